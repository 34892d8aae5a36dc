using System;

namespace Melrovik.Client.BizControls.NotifyWindows
{
	/// <summary>
	/// Class <c>NotifyWindowEventArgs</c> is a derived class of class <c>EventArgs</c> and is used for <c>click</c>, <c>mouseover</c>, 
	/// <c>mousedown</c>, <c>mouseout</c> and <c>mouseup</c> event handling with in the notify window.
	/// </summary>
    public class NotifyWindowEventArgs : EventArgs
    {
		#region Private members

		private NotifyWindow notifyWindow;
		private INotifyWindowElement element;

		#endregion

		#region Public members

		public NotifyWindowEventArgs (NotifyWindow notifyWindow, INotifyWindowElement element)
        {
			this.notifyWindow = notifyWindow;
			this.element = element;
        }

		public NotifyWindow NotifyWindow
		{
			get { return notifyWindow; }
			set { notifyWindow = value ; }
		}

		public INotifyWindowElement Element
		{
			get { return element; }
			set { element = value; }
		}

		#endregion
    }
}
