/*
 * Drives a popup through a slide-in, stay and slide-out cycle with one WinForms Timer. Its Tick
 * handler OnTimer acts on popupState, moving Hidden to Appearing to Visible to Disappearing and
 * back to Hidden. Notify derives per-tick intervals and pixel increments from TimeToShow,
 * TimeToHide and RealHeight, then starts the cycle or, on a popup already shown, restarts its
 * stay. Mouse enter and leave set isMouseOverPopup, which OnTimer reads to hold the popup open or
 * grow it back. Hide ends the cycle, raises PopupHide and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melrovik.Client.Utils;
using Melrovik.Client.Controls;
using Melrovik.Client.Utils.Win32;
using Melrovik.Client.Utils.Sensmon;

namespace Melrovik.Client.BizControls.NotifyWindows
{
	/// <summary>
	/// Class <c>NotifyWindowBase</c> is derived from <c>PopupWindow</c> and animates a popup that slides in,
	/// stays visible for a while and slides out again.
	/// </summary>
    public abstract class NotifyWindowBase
        :PopupWindow
    {
        /// <summary>
        /// Win32 values for showing without activation, placing in the topmost band and not
        /// activating on repositioning, so the popup does not take focus.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010;

		#region Private/protected fields

        /// <summary>
        /// One timer serves every state; its Interval is reassigned on state changes to showEvents,
        /// visibleEvents or hideEvents milliseconds.
        /// </summary>
        protected Timer timer = new Timer();
		protected Rectangle workAreaRectangle;
		protected PopupStates popupState = PopupStates.Hidden;
		/// <summary>
		/// Milliseconds: timeToShow and timeToHide are spread over the animation steps in Notify,
		/// while timeToStay becomes the Visible interval unchanged.
		/// </summary>
		protected int timeToShow = 500, timeToHide = 500, timeToStay = 3000;
		/// <summary>
		/// Timer intervals in milliseconds computed by Notify: one tick per animation step for show
		/// and hide, and a single tick for the whole stay.
		/// </summary>
		protected int showEvents, hideEvents, visibleEvents;
		/// <summary>
		/// Pixels added to or removed from the height on each Appearing or Disappearing tick.
		/// </summary>
		protected int incrementShow, incrementHide;
		protected bool isMouseOverPopup;
		/// <summary>
		/// With Down the top stays at startPosition.Y and the bottom moves; otherwise the bottom
		/// stays at startPosition.Y and the top moves.
		/// </summary>
		protected PopupDirection direction;
		protected Point startPosition;
        /// <summary>
        /// Full size the animation grows toward; NotifyWindow overwrites both with its background
        /// image size.
        /// </summary>
        protected int realWidth = 201;
        protected int realHeight = 116;
        /// <summary>
        /// Read by OnTimer: the first holds a Visible popup while the cursor is over it, the second
        /// turns a Disappearing popup back to Appearing.
        /// </summary>
        protected bool keepVisibleOnMouseOver = true;
        protected bool reShowOnMouseOver = true;
		#endregion

		#region Whole points delegates

		public event EventHandler PopupHide;

		#endregion

		#region constructor

        /// <summary>
        /// Enabled at the default interval while popupState is Hidden; OnTimer has no Hidden case,
        /// so these ticks do nothing until Notify sets a state and interval.
        /// </summary>
        public NotifyWindowBase()
        {
            timer.Enabled = true;
            timer.Tick += new EventHandler(OnTimer);
            Icon = Melrovik.Client.Resource.Icons.Logo;
        }
        #endregion

        #region properties

        public PopupStates PopupState
        {
            get { return popupState; }
        }

		public bool KeepVisibleOnMousOver
        {
            get { return keepVisibleOnMouseOver; }
            set { keepVisibleOnMouseOver = value; }
        }

        public bool ReShowOnMouseOver
        {
            get { return reShowOnMouseOver; }
            set { reShowOnMouseOver = value; }
        }

        public int TimeToShow
        {
            get { return timeToShow; }
            set { timeToShow = value; }
        }

        public int TimeToStay
        {
            get { return timeToStay; }
            set { timeToStay = value; }
        }

        public int TimeToHide
        {
            get { return timeToHide; }
            set { timeToHide = value; }
        }

        public int RealWidth
        {
            get { return realWidth; }
            set { realWidth = value; }
        }

        public int RealHeight
        {
            get { return realHeight; }
            set { realHeight = value; }
        }

        #endregion

        #region Support methods

        public void Notify(Point startPosition, PopupDirection direction)
        {
            // The topmost, non-activating show happens only when Sensmon.is_fullscreen returns
            // false for this handle; the rest of Notify runs either way.
            if (!Sensmon.is_fullscreen(this.Handle))
            {
                NativeMethods.ShowWindow(this.Handle, SW_SHOWNOACTIVATE);
                NativeMethods.SetWindowPos(this.Handle, HWND_TOPMOST, 0, 0, 1, 1, SWP_NOACTIVATE);
            }
			this.startPosition = startPosition;
			this.direction = direction;
			workAreaRectangle = Screen.GetWorkingArea(workAreaRectangle);

			visibleEvents = timeToStay;
			int steps;
			// E.g. TimeToShow 500 and RealHeight 116 give steps = Min(50, 116) = 50, a 10 ms tick
			// and 2 px per tick; capping steps at RealHeight keeps the increment at least 1 px.
			if (timeToShow > 10)
			{
				steps = Math.Min(timeToShow / 10, RealHeight);
				showEvents = timeToShow / steps;
				incrementShow = RealHeight / steps;
			}
			else
			{
				// Durations of 10 ms or less collapse the animation to one full-height step at a
				// 10 ms interval.
				showEvents = 10;
				incrementShow = RealHeight;
			}

			if (timeToHide > 10)
			{
				steps = Math.Min(timeToHide / 10, RealHeight);

				hideEvents = timeToHide / steps;
				incrementHide = RealHeight / steps;
			}
			else
			{
				hideEvents = 10;
				incrementHide = RealHeight;
			}

			switch (popupState)
			{
				case PopupStates.Hidden:
					// create and display the popup window

					MoveWindow(startPosition.X, startPosition.Y, RealWidth, 0);
					ShowWindow(false);

					// From zero height at startPosition, OnTimer grows the window by incrementShow
					// every showEvents ms.
					popupState = PopupStates.Appearing;
					timer.Interval = showEvents;
					timer.Start();
					break;

				case PopupStates.Appearing:
					Refresh();
					break;

				// Already fully shown: restart the stay period from its beginning.
				case PopupStates.Visible:
					timer.Stop();
					timer.Interval = visibleEvents;
					timer.Start();
					Refresh();
					break;

				// Caught while sliding out: snap back to full size at the anchor and begin a fresh
				// stay.
				case PopupStates.Disappearing:
					timer.Stop();
					popupState = PopupStates.Visible;

					int popupTop;
					if (direction == PopupDirection.Down)
						popupTop = startPosition.Y;
					else
						popupTop = startPosition.Y - RealHeight;

					MoveWindow(startPosition.X, popupTop, RealWidth, RealHeight);
					timer.Interval = visibleEvents;
					timer.Start();
					Refresh();
					break;
			}
		}

		/// <summary>
		/// Declared with new, so a call through a base-class reference does not run it; the state
		/// check makes repeated calls raise PopupHide only once.
		/// </summary>
		public new void Hide()
		{
			 try
                {
                    // if already hidden, don't fire PopupHide event again
                    if (popupState != PopupStates.Hidden)
                    {
                        // end the timer
                        if (timer != null)
                            timer.Stop();

                        // Set before raising PopupHide, so a handler that calls Hide or reads
                        // PopupState sees the popup as already hidden.
                        popupState = PopupStates.Hidden;

                        // fire the PopupHide event
                        if (PopupHide != null)
                            PopupHide(this, EventArgs.Empty);

                        Close();
                    }
                }
                catch { }
		}
        #endregion

        /// <summary>
        /// The timer is nulled after disposal, which is why Hide checks it for null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

		#region Event Handling

        /// <summary>
        /// Each tick advances the current state by one step; any exception in a step hides the
        /// popup.
        /// </summary>
        protected void OnTimer(Object obj, EventArgs ea)
        {
            try
            {
                switch (popupState)
                {
                    case PopupStates.Appearing:
                        // popup is appearing, increase height of the window
                        if (Height < RealHeight)
                        {
                            // Growing upward moves the top by the same increment so the bottom
                            // edge stays at startPosition.Y.
                            int popupTop;
                            if (direction == PopupDirection.Down)
                                popupTop = Top;
                            else
                                popupTop = Top - incrementShow;

                            MoveWindow(Left, popupTop, Width, Height + incrementShow);
                        }
                        else
                        {
                            // we have gone past popup height
                            // make sure the correct height and go to visible state
                            timer.Stop();
                            // The last step can overshoot, e.g. TimeToShow 300 gives 3 px steps
                            // and 39 ticks reach 117 for a 116 px popup, so the height is clamped.
                            Height = RealHeight;
                            timer.Interval = visibleEvents;
                            popupState = PopupStates.Visible;
                            timer.Start();
                        }

                        break;

                    case PopupStates.Visible:
                        // window is sitting waiting to disappear
                        // stop timer while we check things out

                        timer.Stop();
                        // Set even when the popup stays Visible, so while the cursor holds it open
                        // the check repeats every hideEvents ms rather than after another full
                        // stay.
                        timer.Interval = hideEvents;

                        // Equivalent to !(keepVisibleOnMouseOver && isMouseOverPopup).
                        if ((keepVisibleOnMouseOver && !isMouseOverPopup) || !keepVisibleOnMouseOver)
                        {
                            popupState = PopupStates.Disappearing;
                        }
                        

                        // resume timer
                        timer.Start();
                        break;

                    case PopupStates.Disappearing:
                        if (reShowOnMouseOver && isMouseOverPopup)
                        {
                            // Growing back keeps the hideEvents interval, since only the move from
                            // Appearing to Visible changes it.
                            popupState = PopupStates.Appearing;
                        }
                        else
                        {
                            // hide window until its height is > 0
                            // otherwise close window completely
                            if (direction == PopupDirection.Down)
                            {
                                // Once no more than one increment of height remains, the popup is
                                // hidden rather than shrunk to zero or below.
                                if (Height > incrementHide)
                                {
                                    MoveWindow(Left, Top, Width, Height - incrementHide);
                                }
                                else
                                {
                                    Hide();
                                }
                            }
                            else
                            {
                                // The top moves down as the height shrinks, keeping the bottom
                                // fixed; reaching the anchor ends the cycle.
                                if (Top < startPosition.Y)
                                {
                                    MoveWindow(Left, Top + incrementHide, Width, Height - incrementHide);
                                }
                                else
                                {
                                    Hide();
                                }
                            }
                        }


                        break;
                }
            }
            catch
            {
                Hide();
            }
        }

		#region Event handling

		/// <summary>
		/// Checks whether cursor is within the popup or not. Also keeps popup visible if cursor is within it.
		/// </summary>
		/// <param name="ea"></param>
		protected override void OnMouseEnter(EventArgs ea)
        {
            base.OnMouseEnter(ea);

            // Read by OnTimer; derived overrides must call this base method to keep the flag
            // current.
            isMouseOverPopup = true;
        }

        protected override void OnMouseLeave(EventArgs ea)
        {
            base.OnMouseLeave(ea);
            
            isMouseOverPopup = false;
        }
        #endregion

        #region Popupstates

        public enum PopupStates
		{
			Hidden,
			Appearing,
			Visible,
			Disappearing
		}

		#endregion

		#endregion
	}
}
