/*
 * Builds the main menu and toolbar from XML and routes their clicks to commands. MenuInit sets up
 * the image lists and the two lookup dictionaries, adds one toolbar button per child of the
 * Toolbar.xml resource, and builds the menu tree from Menu.xml through CreateToolStripMenuItem and
 * the recursive CreateSubMenu. Every item keeps its XmlNode in Tag, so the click handlers read the
 * cmd attribute only when clicked. MainProcessCmd either opens a BaseForm in a cached tab page or
 * passes a HouseMenuItem to MenuClicked, while toolbar clicks always take the MenuClicked path.
 * MenuInit must run before any click handler, because it creates _dictFormList and
 * _dictImageIndex, and _smallImageList and _bigImageList must already exist when it runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HouseClient.HouseManage.HasRentedHouse.UI;
using HouseClient.UI;
using HouseClientHelper;
using Melrovik.Client.Controls;
using HouseCommon;
using HouseClient.WebInfoExtracter.UI;
using HouseResource;
using Melrovik.Client.Controls.TreeList;
using System.Xml;
using System.IO;
using HouseClient.WebInfoImport;
using HouseClient.IMNetwork;
using HouseClient.WorkerRemind.UI;
using System.Threading;
using System.Security.Policy;
namespace HouseClient
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// 大图标key
        /// </summary>
        private const string BigImageAttribute = "image";
        /// <summary>
        /// 小图标图标key
        /// </summary>
        private const string SmallImageAttribute = "smallimage";
        #region 私有字段
        /// <summary> 小图标集合 </summary>
        private ImageList _smallImageList;
        /// <summary> 大图标集合</summary>
        private ImageList _bigImageList;
        /// <summary> 图标集合索引 </summary>
        private Dictionary<string, int> _dictImageIndex;
        /// <summary>
        /// 当前发布表 
        /// </summary>
        private SelectPostSite curPostForm;
        /// <summary>
        /// 临时房源集合
        /// </summary>
        private List<HouseData> _tempPostList;
        #endregion
        /// <summary>
        /// 打开窗体集合
        /// </summary>
        private Dictionary<string, BaseForm> _dictFormList;
        /// <summary>
        /// 标签栏已打开房源数据
        /// </summary>
        private Dictionary<string, System.Windows.Forms.TabPage> _houseTabList;
        /// <summary>
        /// 标签栏已打开房源查看数据
        /// </summary>
        private Dictionary<string, System.Windows.Forms.TabPage> _houseViewList;
        /// <summary>
        /// 是否关闭所有
        /// </summary>
        private bool isCloseAll;
        /// <summary>
        /// 数据url列表
        /// </summary>
        private List<string> dataUrlList;
        /// <summary>
        /// 房源tabId
        /// </summary>
        private List<int> _selectHouseList;
        /// <summary>
        /// 打开房源详细窗口
        /// </summary>
        private Action ShowPostDetailHandler;
        /// <summary>
        /// 刷新房源窗口
        /// </summary>
        private Action RefreshPostDetailHandler;
        /// <summary>
        /// 临时打开房源信息
        /// </summary>
        private ShowPostDataDetail showPostDataDetail;
        private AddHouseData _addHouseDataHandler;
        /// <summary>
        /// 悬浮显示提示
        /// </summary>
        private FlashTip flashTip;
        /// <summary>
        /// 私盘房源窗口
        /// </summary>
        private PersonalHouseListForm personalHouseListForm;
        /// <summary>
        /// 私盘发布信息
        /// </summary>
        private PerhouseSVHouseListForm perhouseSVHouseListForm;
        /// <summary>
        /// 帮手提醒窗体
        /// </summary>
        private WorkerRemindConfigForm workerRemindConfigFrom;
        /// <summary>
        /// 已租房源窗体
        /// </summary>
        private HasRentedHouseListForm hasRentedHouseListForm;
        /// <summary>
        /// 提醒计时器
        /// </summary>
        private System.Threading.Timer remindTimer;
        #region Handler
        /// <summary>
        /// 显示悬浮提示信息
        /// </summary>
        public Action<string> ShowTipHandler;
        /// <summary>
        /// 显示消息标签栏
        /// </summary>
        public Action<string> ShowNotiryWindowHandler;
        #endregion
        /// <summary>
        /// 出售生成被选中的房源ID
        /// </summary>
        private List<int> sellSelList;

        /// <summary>
        /// 于出租被选中的房源ID
        /// </summary>
        private List<int> rentSelList;
        private int houseTempId;
        /// <summary>
        /// 临时最小宽度
        /// </summary>
        private int soufunMinWidth;
        /// <summary> 提示窗体 </summary>
        private NotifyWindow _notify;
        /// <summary> 主窗体上下文 </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Receives one top-level item per child of the Menu.xml root, each with a dropdown built
        /// by CreateSubMenu.
        /// </summary>
        private StyleMenuStrip msMain;
        /// <summary>
        /// Receives one button per child of the Toolbar.xml root, added in document order after any
        /// items it already holds.
        /// </summary>
        private StyleToolStrip toolStrip;
        private StyleStatusStrip ssStatus;
        private System.Windows.Forms.ToolStripStatusLabel tsMainStatus;
        private AppearanceControl acStyle;
        /// <summary>
        /// Hosts the pages of forms opened by MainProcessCmd; its ImageList is _smallImageList, so
        /// a page's ImageIndex counts positions in that list.
        /// </summary>
        private System.Windows.Forms.TabControl mainTab;
        private System.Windows.Forms.TabPage mainSellPage;
        /// <summary>
        /// Uses _bigImageList for its icons, and a double-click on it dispatches the selected
        /// item's Tag through MainProcessCmd.
        /// </summary>
        private System.Windows.Forms.ListView mainListView;
        private XSplitContainer sellSplit;
        private System.Windows.Forms.Label lbSellHouseType;
        private System.Windows.Forms.ComboBox cbHouseType;
        private System.Windows.Forms.TextBox txtAreaName;
        private System.Windows.Forms.Label lbAreaName;
        private NumericTextBox txtStartSize;
        private System.Windows.Forms.Label lbStartSize;
        private NumericTextBox txtEndSize;
        private System.Windows.Forms.Label lbEndSize;
        private NumericTextBox txtEndPrice;
        private NumericTextBox txtStartPrice;
        private System.Windows.Forms.Label lbEndPrice;
        private System.Windows.Forms.Label lbStartPrice;
        private System.Windows.Forms.Panel pnlNotify;
        private System.Windows.Forms.PictureBox pbNotify;
        private System.Windows.Forms.Label lbNotify;
        private System.Windows.Forms.NotifyIcon niTip;
        private StyleContextMenu cmNotifyIcon;
        private System.Windows.Forms.ToolStripMenuItem cmNotifyIconLogin;
        private System.Windows.Forms.ToolStripMenuItem cmNotifyIconExit;
        private ImageButton btnClear;
        private ImageButton btnDelete;
        private System.Windows.Forms.TabPage mainRentPage;
        private XSplitContainer rentSplit;
        private ImageButton btnDeleteRent;
        private ImageButton btnClearRent;
        private NumericTextBox txtRentEndPrice;
        private NumericTextBox txtRentStartPrice;
        private NumericTextBox txtRentEndAreaSize;
        private NumericTextBox txtRentStartSize;
        private System.Windows.Forms.ComboBox cbRentHouseType;
        private System.Windows.Forms.Label lbHouseRentType;
        private System.Windows.Forms.TextBox txtRentArea;
        private System.Windows.Forms.Label lbRentArea;
        private System.Windows.Forms.Label lbRentStartSize;
        private System.Windows.Forms.Label lbRentEndAreaSize;
        private System.Windows.Forms.Label lbRentStartPrice;
        private System.Windows.Forms.Label lbRentEndPrice;
        private ButtonXP cbSellSelectAll;
        private ButtonXP cbRentSelectAll;
        private System.Windows.Forms.ToolTip tabToolTip;
        private MarqueePanel pnlMarquee;
        private System.Windows.Forms.ComboBox cbSellHouseType;
        private System.Windows.Forms.Label lbHouseType;
        private System.Windows.Forms.ComboBox cbHouseRentType;
        private System.Windows.Forms.Label lbRentHouseType;
        private ButtonXP btnRentMore;
        private ButtonXP btnRefreshRentHouse;
        private System.Windows.Forms.ContextMenuStrip cmGrid;
        private System.Windows.Forms.ToolStripMenuItem tmEdit;
        private System.Windows.Forms.ToolStripMenuItem tmCopy;
        private System.Windows.Forms.ToolStripMenuItem tmDelete;
        private System.Windows.Forms.ToolStripMenuItem tmRefresh;
        private System.Windows.Forms.ToolStripMenuItem tmDeleteSiteData;
        private System.Windows.Forms.ToolStripSeparator tsSplit1;
        private ButtonXP btnSellMore;
        private ButtonXP btnRefreshHouse;
        private System.Windows.Forms.ContextMenuStrip cmMore;
        private System.Windows.Forms.ToolStripMenuItem tmDeleteHouse;
        private System.Windows.Forms.ToolStripMenuItem tmImportStores;
        private System.Windows.Forms.ToolStripMenuItem tsExport;
        private System.Windows.Forms.ComboBox cbSellStatus;
        private System.Windows.Forms.ComboBox cbRentStatus;
        private System.Windows.Forms.ToolStripMenuItem tsImport;
        private System.Windows.Forms.ComboBox cbSellIsPost;
        private System.Windows.Forms.ComboBox cbRentIsPost;
        private ImageButton btnSellExpand;
        private NumericTextBox txtSellFloorCount;
        private NumericTextBox txtSellFloor;
        private System.Windows.Forms.Label lbSellFloorCount;
        private System.Windows.Forms.Label lbSellFloor;
        private System.Windows.Forms.Label lbSellName;
        private System.Windows.Forms.Label lbSellMobileNo;
        private System.Windows.Forms.TextBox txtSellMobileNo;
        private System.Windows.Forms.TextBox txtSellName;
        private System.Windows.Forms.TextBox txtRentMobileNo;
        private System.Windows.Forms.TextBox txtRentName;
        private NumericTextBox txtRentFloorCount;
        private NumericTextBox txtRentFloor;
        private System.Windows.Forms.Label lbRentFloor;
        private System.Windows.Forms.Label lbRentFloorCount;
        private System.Windows.Forms.Label lbRentName;
        private System.Windows.Forms.Label lbRentMobileNo;
        private ImageButton btnRentExpand;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.ToolStripSeparator tsSplit2;
        private System.Windows.Forms.ToolStripMenuItem tmFollowUp;
        private System.Windows.Forms.ToolStripMenuItem tmShare;
        private ImageButton btnSelColumn;
        private ImageButton btnRentSelCol;
        private SplitContainer sellGridSplit;
        private DevDataGridView dataGrid;
        private System.Windows.Forms.DataGridViewCheckBoxColumn sellCheckColumn;
        private Pager pgSell;
        private System.Windows.Forms.Label lbPhone;
        private System.Windows.Forms.Label lbPhoneTitle;
        private SplitContainer rentGridSplit;
        private DevDataGridView dataGridRent;
        private System.Windows.Forms.DataGridViewCheckBoxColumn rentCheckColumn;
        private Pager pgRent;
        private System.Windows.Forms.Label lbRentPhone;
        private System.Windows.Forms.Label lbRentPhoneTitle;
        private System.Windows.Forms.Panel pnlWaiting;
        private System.Windows.Forms.Label lbWaiting;
        private System.Windows.Forms.PictureBox pbWaiting;
        private bool _isShow;
        private SelectPostSite tempRefreshForm;
        private SelectPostSite tempDeleteForm;
        private MarqueeItem lastAddRemindItem;
        private NotifyWindow personalHouseNotifyForm;
        private NotifyWindow workerRemindNotifyForm;
        private WebInfoImportForm _webInfoImportForm;
        private string _ShareMesage;
        private NotifyWindow renewNotifyForm;
        private string deleteInfo;
        private bool _valueChangeSearch;
        private bool _isSellSelectAll;
        private bool _isRentSelectAll;
        private object _saveObj;
        private int _rowIndex;
        private Dictionary<int, DateTime> _dictDbClick;
        private bool sellExpand;
        private bool rentExpand;
        private ClientLoginForm clientLoginForm;

        /// <summary> 构建万能菜单 </summary>
        private void MenuInit()
        {
            // Both dictionaries are replaced on each call, which empties the open-form cache; 128
            // and 48 are only starting capacities, not limits.
            _dictImageIndex = new Dictionary<string, int>(128);
            _dictFormList = new Dictionary<string, BaseForm>(48);
            // ImageList scales every added image to ImageSize, so toolbar and tab icons come out
            // at 16x16 and list view icons at 32x32 whatever the source size.
            _smallImageList.ImageSize = new Size(16, 16);
            _bigImageList.ImageSize = new Size(32, 32);
            _smallImageList.ColorDepth = ColorDepth.Depth32Bit;
            _bigImageList.ColorDepth = ColorDepth.Depth32Bit;
            // Tab pages take icons from the small list, which is why the index stored for a
            // toolbar image can be used directly as a TabPage.ImageIndex.
            mainListView.LargeImageList = _bigImageList;
            mainTab.ImageList = _smallImageList;
            // The counter matches the real position of each added image only while _smallImageList
            // is still empty when the loop starts; with the list empty, the first button's image
            // sits at 0, the next at 1, and so on.
            int imageIndex = 0;
            // When the resource or its root element is missing, the toolbar gets no buttons and
            // the method goes straight on to the menu.
            XmlDocument doc = ResourceManager.GetXmlDocument("Toolbar.xml");
            if (doc != null && doc.DocumentElement != null)
            {
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Every child of the root must carry image, text and cmd attributes, because
                    // they are read directly; the image goes only into the small list, never into
                    // the big one.
                    Image img = ResourceManager.GetImage(node.Attributes[BigImageAttribute].Value);
                    _smallImageList.Images.Add(img);
                    // The key is the image name, so two entries that share one image name leave
                    // the dictionary pointing at the later index.
                    _dictImageIndex[node.Attributes[BigImageAttribute].Value] = imageIndex;
                    imageIndex++;

                    ToolStripItem item = new ToolStripButton(node.Attributes["text"].Value, img);
                    toolStrip.Items.Add(item);
                    // Storing the XmlNode lets the click handler read the cmd attribute when
                    // clicked, instead of copying it here.
                    item.Tag = node;
                    // Only the exact lowercase value "false" hides the button; the comparison is
                    // case-sensitive, so "False" leaves it visible.
                    if (node.Attributes["visible"] != null && node.Attributes["visible"].Value == "false")
                    {
                        item.Visible = false;
                    }
                    // The handler passes the Tag, not the button, so ToolBarClickHandler receives
                    // the XmlNode itself.
                    item.Click += (sender, e) =>
                    {
                        ToolBarClickHandler(((ToolStripItem)sender).Tag);
                    };
                    // Runs after the visible check and sets Visible again, so for this command the
                    // visible attribute has no effect: the button shows only when
                    // HouseGlobal.HasAgentInUserArea is false.
                    if (node.Attributes["cmd"].Value == "ApplyAgent")
                    {
                        item.ForeColor = Color.Red;
                        item.Visible = !HouseGlobal.HasAgentInUserArea;
                        // The text attribute is used as a format string, with the user's city put
                        // in place of {0}; text "Apply {0}" with city "X" gives "Apply X".
                        item.Text = string.Format(node.Attributes["text"].Value, HouseGlobal.CurrentUser.City);
                    }
                }
            }

            // Subscribed once for each MenuInit call.
            mainListView.DoubleClick += new EventHandler(mainListView_DoubleClick);
            const string MenuFilePath = "Menu.xml";
            string menuFilePath = Path.Combine(HouseCommon.CityManager.ZalvavanPath, MenuFilePath);
            XmlDocument menuDoc = null;
            // A Menu.xml under CityManager.ZalvavanPath takes precedence over the built-in
            // resource. When that file exists but cannot be loaded, the resource copy is used
            // instead.
            if (File.Exists(menuFilePath))
            {
                try
                {
                    menuDoc = new XmlDocument();
                    menuDoc.Load(menuFilePath);
                }
                catch
                {
                    menuDoc = ResourceManager.GetXmlDocument(MenuFilePath);
                }
            }
            else
            {
                menuDoc = ResourceManager.GetXmlDocument(MenuFilePath);
            }
            // Each top-level element becomes a menu bar entry, and its own Click is wired too, so
            // a top-level node with a cmd attribute runs a command when clicked.
            if (menuDoc != null && menuDoc.DocumentElement != null)
            {
                foreach (XmlNode node in menuDoc.DocumentElement.ChildNodes)
                {
                    ToolStripMenuItem item = CreateToolStripMenuItem(node);
                    CreateSubMenu(node, item);
                    item.Click += item_Click;
                    msMain.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Passes the first selected item's Tag on; MainProcessCmd acts only when that Tag is an
        /// XmlNode with a cmd attribute.
        /// </summary>
        private void mainListView_DoubleClick(object sender, EventArgs e)
        {
            ListView list = sender as ListView;
            if (list.SelectedItems[0] != null)
            {
                MainProcessCmd(list.SelectedItems[0].Tag);
            }
        }

        /// <summary>
        /// The argument is the button's Tag, not the control that raised the event.
        /// </summary>
        private void ToolBarClickHandler(object sender)
        {
            XmlNode node = sender as XmlNode;
            if (node != null)
            {
                if (node.Attributes["cmd"] != null)
                {
                    // The whole cmd value becomes the Key, without the comma split done in
                    // MainProcessCmd, so a toolbar command never opens a form through the "0"
                    // path; cmd "ApplyAgent" gives Key "ApplyAgent".
                    HouseMenuItem houseMenu = new HouseMenuItem() { Key = node.Attributes["cmd"].Value, Text = node.Attributes["text"].Value };
                    MenuClicked(houseMenu);
                }
            }
        }

        /// <summary>
        /// Sends the selected tree node's Tag through the same dispatch as menu items, so it must
        /// be an XmlNode for anything to happen.
        /// </summary>
        private void tree_AfterNodeSelect(object sender, Melrovik.Client.Controls.TreeList.Node node)
        {
            if (node != null)
            {
                MainProcessCmd(node.Tag);
            }
        }

        /// <summary>
        /// Adds the small and the big image at the same step so that both lists keep one shared
        /// index, stored in ImageId and under both image names in _dictImageIndex. Because the
        /// caller passes imgCount by reference, repeated calls number the nodes consecutively; the
        /// node needs text, image and smallimage attributes.
        /// </summary>
        private Melrovik.Client.Controls.TreeList.Node BuilderNode(XmlNode node, ref int imgCount)
        {
            Melrovik.Client.Controls.TreeList.Node nodeInfo = new Melrovik.Client.Controls.TreeList.Node(node.Attributes["text"].Value);
            nodeInfo.Tag = node;
            _smallImageList.Images.Add(ResourceManager.GetImage(node.Attributes[SmallImageAttribute].Value));
            _bigImageList.Images.Add(ResourceManager.GetImage(node.Attributes[BigImageAttribute].Value));
            nodeInfo.ImageId = imgCount;
            _dictImageIndex[node.Attributes[BigImageAttribute].Value] = imgCount;
            _dictImageIndex[node.Attributes[SmallImageAttribute].Value] = imgCount;
            imgCount++;
            return nodeInfo;
        }

        /// <summary>
        /// Walks the children recursively: a child with a text attribute becomes a menu item with
        /// its own subtree, and a child without one becomes a separator.
        /// </summary>
        private void CreateSubMenu(XmlNode parentNode, ToolStripMenuItem parentItem)
        {
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.Attributes["text"] != null)
                {
                    try
                    {
                        // A missing cmd becomes an empty string, so the Contains test below needs
                        // no null check and simply fails.
                        string cmd = node.Attributes["cmd"]==null?string.Empty: node.Attributes["cmd"].Value;
                        // Any cmd containing "HasRentedHouse" is added, with its whole subtree,
                        // only for the user name "sample_user"; for anyone else the node is
                        // skipped, and so are its children.
                        if (cmd.Contains("HasRentedHouse"))
                        {
                            if (HouseGlobal.CurrentUser.UserName == "sample_user")
                            {
                                ToolStripMenuItem rentedItem = CreateToolStripMenuItem(node);
                                parentItem.DropDownItems.Add(rentedItem);
                                rentedItem.Click += item_Click;
                                // Reading Value requires the image attribute on this node; if it
                                // is missing, the exception goes to the catch below and the node
                                // is dropped.
                                if (!string.IsNullOrEmpty(node.Attributes[BigImageAttribute].Value))
                                {
                                    rentedItem.Image = ResourceManager.GetImage(node.Attributes[BigImageAttribute].Value);
                                }
                                CreateSubMenu(node, rentedItem);
                            }
                            continue; 
                        }
                    }
                    catch
                    {
                        // A restricted node that fails while being built is left out, not built
                        // again below as an ordinary item.
                        continue;
                    }
                    // Ordinary items are built outside the try, so a failure here propagates out
                    // of CreateSubMenu and out of MenuInit.
                    ToolStripMenuItem item = CreateToolStripMenuItem(node);
                    parentItem.DropDownItems.Add(item);
                    item.Click += item_Click;
                    // CreateToolStripMenuItem has already set the image whenever the attribute
                    // exists; here the image is loaded again only when the value is non-empty, and
                    // an item without the image attribute throws.
                    if (!string.IsNullOrEmpty(node.Attributes[BigImageAttribute].Value))
                    {
                        item.Image = ResourceManager.GetImage(node.Attributes[BigImageAttribute].Value);
                    }
                    CreateSubMenu(node, item);
                }
                else
                {
                    // A separator needs a name attribute, because it is read directly.
                    ToolStripSeparator separator = new ToolStripSeparator();
                    separator.Name = node.Attributes["name"].Value;
                    parentItem.DropDownItems.Add(separator);
                }
            }
        }

        /// <summary>
        /// Name is optional and becomes an empty string when absent, but text is required; the Tag
        /// lets item_Click pass the node to MainProcessCmd.
        /// </summary>
        private static ToolStripMenuItem CreateToolStripMenuItem(XmlNode node)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Name = node.Attributes["name"]==null?string.Empty: node.Attributes["name"].Value;
            item.Text = node.Attributes["text"].Value;
            item.Tag = node;
            if (node.Attributes[BigImageAttribute] != null)
                item.Image = ResourceManager.GetImage(node.Attributes[BigImageAttribute].Value);
            return item;
        }

        /// <summary>
        /// ToolStripMenuItem derives from ToolStripDropDownItem, so every menu item built here
        /// passes the cast; items without a Tag are ignored.
        /// </summary>
        private void item_Click(object sender, EventArgs e)
        {

            ToolStripDropDownItem item = sender as ToolStripDropDownItem;
            if (item != null && item.Tag != null)
            {
                MainProcessCmd(item.Tag);
            }
        }

        /// <summary>
        /// The cmd attribute has the form "kind,argument": kind "0" opens a form type in a tab,
        /// while kinds "1" and "2" both pass the argument to MenuClicked. Nodes without a usable
        /// cmd, and any other kind, do nothing.
        /// </summary>
        private void MainProcessCmd(object objNode)
        {
            BaseForm newForm = new BaseForm();
            XmlNode node = objNode as XmlNode;
            if (node != null)
            {
                if (node.Attributes["cmd"] != null)
                {
                    string cmd = node.Attributes["cmd"].Value;
                    if (!string.IsNullOrEmpty(cmd))
                    {
                        // The kinds 0, 1 and 2 all read cmdInfo[1], so their cmd must contain a
                        // comma followed by a second part, as in "1,Export".
                        string[] cmdInfo = cmd.Split(new char[] { ',' });
                        if (cmdInfo.Length > 0)
                        {
                            switch (cmdInfo[0])
                            {
                                case "0"://WinForm
                                    {
                                        string strFormName = cmdInfo[1];

                                        // Forms are cached by type name, so reopening one brings
                                        // back the same instance and its page, not a new form.
                                        if (!_dictFormList.TryGetValue(strFormName, out newForm))
                                        {
                                            // Type.GetType with true throws when the name does not
                                            // resolve; a type that resolves but is not a BaseForm
                                            // gives null, and then nothing is opened or cached.
                                            newForm = Activator.CreateInstance(Type.GetType(strFormName, true)) as BaseForm;
                                            if (newForm != null)
                                            {
                                                TabPage page = new TabPage(node.Attributes["text"].Value);
                                                page.BackColor = this.BackColor;
                                                // The form gets its page and the tab control before
                                                // the page is added, so it can refer to both.
                                                newForm.CurrentPage = page;
                                                newForm.CurrentTab = mainTab;
                                                newForm.Icon = this.Icon;
                                                _dictFormList[strFormName] = newForm;
                                                // The image name must already be in _dictImageIndex,
                                                // filled by the toolbar loop or BuilderNode; menu
                                                // images are not registered, so a missing key throws
                                                // KeyNotFoundException.
                                                page.ImageIndex = _dictImageIndex[node.Attributes[BigImageAttribute].Value];
                                                // Only a direct child named mainPanel is looked for;
                                                // adding it to the page moves it out of the form, so
                                                // the form's panel appears inside the tab while the
                                                // form itself is never shown.
                                                Control[] ctrlTemp = newForm.Controls.Find("mainPanel", false);
                                                if (ctrlTemp.Length > 0)
                                                {
                                                    page.Controls.Add(ctrlTemp[0]);
                                                }
                                                mainTab.TabPages.Add(page);
                                                mainTab.SelectedTab = page;
                                            }

                                        }
                                        else
                                        {
                                            // IndexOf returns -1 when the page has been taken off
                                            // the tab control; adding the same page back restores
                                            // it with its controls as they were left.
                                            if (mainTab.TabPages.IndexOf(newForm.CurrentPage) == -1)
                                            {
                                                mainTab.TabPages.Add(newForm.CurrentPage);
                                            }
                                            mainTab.SelectedTab = newForm.CurrentPage;
                                        }
                                        break;
                                    }
                                // Kinds "1" and "2" are handled the same way: "2,Export" gives Key
                                // "Export", with the node's text as Text.
                                case "1":
                                    {
                                        HouseMenuItem item = new HouseMenuItem() { Key = cmdInfo[1], Text = node.Attributes["text"].Value };
                                        MenuClicked(item);
                                        break;
                                    }
                                case "2":
                                    {
                                        HouseMenuItem item = new HouseMenuItem() { Key = cmdInfo[1], Text = node.Attributes["text"].Value };
                                        MenuClicked(item);
                                        break;
                                    }
                            }

                        }
                    }
                }

            }
        }

        /// <summary>
        /// Unlike the tree selection handler, this one expects the node's Tag to be a HouseMenuItem
        /// and calls MenuClicked directly; any other Tag is ignored.
        /// </summary>
        private void LeftNavMenu_Click(object sender, Melrovik.Client.Controls.TreeList.Node node)
        {
            HouseMenuItem item = node.Tag as HouseMenuItem;
            if (item != null)
            {
                MenuClicked(item);
            }
        }
    }
}
