/*
 * A Windows Forms control, built on the OpenGL control, drives a native satellite simulation
 * through Module1 and turns mouse input into edits of the shared view record. The constructor
 * fetches the native config and simulation records, hooks the mouse handlers and starts a
 * repeating timer. Each tick advances the simulation clock, steps the model, refreshes the info
 * panel and redraws. Mouse down picks one mode (select, translate, zoom or drag), mouse move
 * applies that mode to the view, and mouse up clears it. setSimulationTimerAndInterval writes
 * tmr.Interval, so it must run after the timer is created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Timers;

namespace FreefallExp
{
	public partial class Freefall : OpenGL
	{
		object formInfo = null;
		object formSats = null;
		Form form = null;

		/// <summary>
		/// Native configuration record from Module1; methods that dereference it check it for null
		/// first.
		/// </summary>
		unsafe iConfig* config = null;

		/// <summary>
		/// While nonzero, setModified does not flag the owning form as modified.
		/// </summary>
		int inhibit = 0;
		unsafe iSimulation* simulation = null;
		System.Timers.Timer tmr;

		Point mousePoint, oldPoint;
		/// <summary>
		/// Mode flags are 0 or 1; mouseDown sets at most one of them and mouseUp clears all three.
		/// </summary>
		int inZoom;
		int inTrans;
		int inDrag;
		/// <summary>
		/// Sets the drag axis: 0 is free, 1 means the axis is not chosen yet, 2 is horizontal only
		/// and 3 is vertical only.
		/// </summary>
		int dragStatus;
		/// <summary>
		/// Holds -1 until a satellite is hit; setPerspective(1) uses it as the lock target.
		/// </summary>
		int lastSelected = -1;
		/// <summary>
		/// Compared with "Satellites" and "Info" to decide which panel a selection or tick
		/// refreshes.
		/// </summary>
		public string content;

		public unsafe Freefall(Form form)
		{
			this.form = form;

			// If anything in the try block throws, constructed stays false and the finally block
			// disposes the half-built control.
			bool constructed = false;
			try
			{
				this.inhibit = 0;
				this.config = Module1.GetConfig(0);
				this.simulation = Module1.GetSimulation(0);
				this.renderLabels();
				ThreadPool.QueueUserWorkItem(new WaitCallback(Freefall.UpdateCloudCover), this);
				base.MouseDown += new MouseEventHandler(this.mouseDown);
				base.MouseUp += new MouseEventHandler(this.mouseUp);
				base.MouseMove += new MouseEventHandler(this.mouseMove);
				this.tmr = new System.Timers.Timer();
				this.tmr.Elapsed += new ElapsedEventHandler(Freefall.TimerEvent);
				// Elapsed is raised on the control's UI thread, and TimerEvent recovers this
				// instance from SynchronizingObject.
				this.tmr.SynchronizingObject = this;
				this.tmr.AutoReset = true;
				this.tmr.Interval = 25.0;
				this.startTimer();
				// Replaces the 25 ms placeholder interval with one derived from the configuration.
				this.setSimulationTimerAndInterval();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}
		private void releaseResources()
		{
		}

		public unsafe void startSimulation()
		{
			this.simulation->runSimulation = 1;
			this.startTimer();
		}

		public unsafe void stopSimulation()
		{
			this.simulation->runSimulation = 0;
			this.stopTimer();
		}

		public void setReconfigureDisplay(int reconfigure)
		{
			reconfigureDisplay = reconfigure;
		}
		public void setFormInfo(object pFormInfo)
		{
			this.formInfo = pFormInfo;
		}
		public void setFormSats(object pFormSats)
		{
			this.formSats = pFormSats;
		}

		/// <summary>
		/// Perspective 0 resets the view angle to cx -90; 1 and 2 centre it, 1 locks on the last
		/// selected satellite, and 2 starts zoomed out further (sy 0.05 instead of 0.01).
		/// Translation is reset in every case.
		/// </summary>
		public unsafe void setPerspective(int p)
		{
			iView* pView = Module1.GetView(0);

			pView->perspective = p;
			pView->sy = 0.01f;
			if (p == 0)
			{
				pView->cx = -90;
				pView->cy = 0;
			}
			else
			{
				pView->cx = 0;
				pView->cy = 0;

				if (p == 1)
				{
					if (lastSelected > -1)
					{
						pView->lockedOn = lastSelected;
					}
				}
				else if (p == 2)
				{
					pView->sy = 0.05f;
				}
			}

			pView->tx = 0;
			pView->ty = 0;
			this.Invalidate();
		}
		// startup method: based on config.simulationRate.
		// Adjust SimulationInterval and the timer interval accordingly.
		public unsafe void setSimulationTimerAndInterval()
		{
			if (null == this.simulation)
			{
				return;
			}
			if (null == config)
			{
				return;
			}
			// simulationRate is the display interval in milliseconds and is raised to at least 10;
			// for example, 25 becomes 0.025 s.
			if (config->simulationRate < 10)
			{
				config->simulationRate = 10;
			}

			double currentInterval = ((double)config->simulationRate / 1000);
			this.simulation->SimulationInterval = 1;

			double FTInterval;
			// When the internal clock ticks less often than the display, each timer tick advances
			// one clock unit at the clock's own period. For example, rate 25 ms allows 40 per
			// second, so a clock rate of 20 gives a 0.05 s timer with SimulationInterval 1.
			if (config->internalClockRate < ((int)(1 / currentInterval)))
			{
				if (config->internalClockRate < 1)
				{
					config->internalClockRate = 1;
				}
				FTInterval = 1.0 / config->internalClockRate;
			}
			else
			{
				// Otherwise grow the step from 1 until one tick covers at least the display
				// interval; e.g. rate 100 with 0.025 s stops at n = 3, giving 0.03 s, so the timer
				// runs at 30 ms.
				long n = 0;
				do
				{
					simulation->SimulationInterval = n + 1;
					n = simulation->SimulationInterval;
					FTInterval = (double)n / config->internalClockRate;
				} while (FTInterval < currentInterval);
			}
			// Converts seconds to the milliseconds that System.Timers.Timer expects.
			this.tmr.Interval = FTInterval * 1000;
		}

		public void inhibitConfigChanges(int x)
		{
			this.inhibit = x;
		}
		public void setModified()
		{
			if (this.form != null && this.inhibit == 0)
			{
				((Form1)this.form).setModified(1);
			}
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			this.mouseWheel(this, e);
		}

		private void mouseDown(object sender, MouseEventArgs e)
		{
			oldPoint = new Point(e.X, e.Y);

			Select();

			bool usenew = (Control.ModifierKeys != Keys.Shift);
			Size size = this.ClientSize;
			// Holding Shift passes 0 instead of 1 as the last argument. The Y value is flipped
			// because window coordinates grow downward.
			int satid = Module1.SelectSatellite(0, oldPoint.X, size.Height - oldPoint.Y, 1, (usenew)? 1 : 0);

			// A hit on a satellite only selects it; no drag, zoom or translate starts. Otherwise
			// Control, then Shift, then the right or middle button are checked in that order, and
			// anything else starts a drag.
			if (satid > -1)
			{
				this.lastSelected = satid;
				if (null != this.formSats && this.content == "Satellites")
				{
					((FormSatellites)this.formSats).UpdateSatPreferences();
				}

				if (Module1.GetNumSelectedSatellites(0) == 1 && this.formInfo != null && this.content == "Info")
				{
					((FormInfo)this.formInfo).UpdateInfo();
				}
				this.Invalidate();
			}
			else if (Control.ModifierKeys == Keys.Control)
			{
				this.inTrans = 1;
			}
			else if (Control.ModifierKeys == Keys.Shift)
			{
				this.inZoom = 1;
			}
			else if (e.Button == MouseButtons.Right)
			{
				this.inZoom = 1;
			}
			else if (e.Button == MouseButtons.Middle)
			{
				this.inZoom = 1;
			}
			else
			{
				this.inDrag = 1;
				this.dragStatus = 0;
				// Alt held at press time defers the axis choice to the first move.
				if (Control.ModifierKeys == Keys.Alt)
				{
					this.dragStatus = 1;
				}
			}
		}

		private void mouseUp(object sender, MouseEventArgs e)
		{
			this.inDrag = 0;
			this.inZoom = 0;
			this.inTrans = 0;
		}
		private unsafe void mouseMove(object sender, MouseEventArgs e)
		{
			if (this.inDrag == 0 && this.inZoom == 0 && this.inTrans == 0)
			{
				return;
			}
			mousePoint.X = e.X;
			mousePoint.Y = e.Y;

			Size size = this.ClientSize;

			iView* pView = Module1.GetView(0);

			double lambdaPerWidth, phiPerHeight;
			// Degrees per full width or height are 14.4 or 7.2 divided by sy. Outside perspective
			// 0, sy is capped at 0.07 for this calculation. For example, sy 0.01 gives 1440, which
			// is then clamped to 720.
			if (pView->perspective == 0)
			{
				lambdaPerWidth = 14.4 / pView->sy;
				phiPerHeight = 7.2 / pView->sy;
			}
			else
			{
				if (pView->sy > 0.07)
				{
					lambdaPerWidth = 14.4 / 0.07;
					phiPerHeight = 7.2 / 0.07;
				}
				else
				{
					lambdaPerWidth = 14.4 / pView->sy;
					phiPerHeight = 7.2 / pView->sy;
				}
			}

			if (lambdaPerWidth > 720.0)
			{
				lambdaPerWidth = 720.0;
			}
			if (phiPerHeight > 360.0)
			{
				phiPerHeight = 360.0;
			}
			if (this.inDrag == 1)
			{
				double deltaX = (mousePoint.X - this.oldPoint.X);
				double deltaY = (this.oldPoint.Y - mousePoint.Y);
				switch (this.dragStatus)
				{
					// The first move with unequal deltas fixes the axis for the rest of the drag.
					// Equal deltas keep status 1 and apply both deltas.
					case 1:
						{
							if ((Math.Abs(deltaX) > Math.Abs(deltaY)))
							{
								this.dragStatus = 2;
								deltaY = 0.0;
								break;
							}
							if ((Math.Abs(deltaY) > Math.Abs(deltaX)))
							{
								this.dragStatus = 3;
								deltaX = 0.0;
							}
							break;
						}
					case 2:
						{
							deltaY = 0.0;
							break;
						}
					case 3:
						{
							deltaX = 0.0;
							break;
						}
					default:
						{
							break;
						}
				}
				// Horizontal mouse motion turns cy and vertical motion turns cx.
				pView->cy = (float)(deltaX * lambdaPerWidth / size.Width) + pView->cy;
				pView->cx = pView->cx - (float)(deltaY * phiPerHeight / size.Height);
			}
			else if (this.inZoom != 0)
			{
				// Dragging up by 10 px divides sy by 1.1 and dragging down by 10 px multiplies it
				// by 1.1; sy is capped at 2.2.
				double verticalDelta = (this.oldPoint.Y - mousePoint.Y);
				if (verticalDelta > 0.0)
				{
					pView->sy = (float)(pView->sy / (verticalDelta * 0.01 + 1.0));
				}
				else
				{
					pView->sy = (float)((1 - verticalDelta * 0.01) * pView->sy);
				}
				if (pView->sy > 2.2)
				{
					pView->sy = 2.2f;
				}
			}
			else if (this.inTrans != 0)
			{
				// Pan speed is 0.5/sy per pixel, so a smaller sy pans further per pixel.
				pView->tx = (float)(pView->tx - (this.oldPoint.X - mousePoint.X) * (0.5 / pView->sy));
				pView->ty = (float)(pView->ty - (mousePoint.Y - this.oldPoint.Y) * (0.5 / pView->sy));
			}

			// Deltas are measured from the previous move, not from the press point.
			this.oldPoint = mousePoint;
			this.Invalidate();
		}

		private unsafe void mouseWheel(object sender, MouseEventArgs e)
		{
			iView* pView = Module1.GetView(0);

			// A standard notch of 120 gives 12, so sy is divided by 1.12 when the wheel rolls
			// forward.
			double delta = e.Delta * 0.1;

			if (delta > 0.0)
			{
				pView->sy = (float)(pView->sy / (delta * 0.01 + 1.0));
			}
			else
			{
				pView->sy = (float)((1 - delta * 0.01) * pView->sy);
			}
			if (pView->sy > 2.2)
			{
				pView->sy = 2.2f;
			}
			this.Invalidate();
		}

		public static unsafe void TimerEvent(object obj, ElapsedEventArgs args)
		{
			Freefall pFreefall = (Freefall)((System.Timers.Timer)obj).SynchronizingObject;

			iSimulation* simulation = pFreefall.simulation;
			if (null == simulation)
			{
				return;
			}
			if (pFreefall.config == null)
			{
				return;
			}
			// The clock advances by SimulationInterval units per tick and is copied to julianDay
			// before Module1.step reads the configuration.
			simulation->surrogateClock += simulation->SimulationInterval;

			pFreefall.config->julianDay = pFreefall.simulation->surrogateClock;

			Module1.step(0);
			if (Module1.GetNumSelectedSatellites(0) == 1 && pFreefall.formInfo != null && pFreefall.content == "Info")
			{
				((FormInfo)pFreefall.formInfo).UpdateInfo();
			}
			pFreefall.RenderTime();
			pFreefall.Invalidate();
		}
		public void startTimer()
		{
			this.tmr.Start();
		}
		public void stopTimer()
		{
			this.tmr.Stop();
		}

		public unsafe void setDisplay(int viewid)
		{
			if (null == config)
			{
				return;
			}
			if (viewid < 0)
			{
				return;
			}
			// Valid view ids run from 0 to GetNumObservations minus one; others are ignored.
			if (viewid >= Module1.GetNumObservations(0))
			{
				return;
			}
			// While paused, the change applies at once and the toolbar is refreshed. While
			// running, Module1.Transition is used instead.
			if (this.simulation->runSimulation == 0)
			{
				Module1.TransitionImmediately(0, viewid);
				if (this.form != null)
				{
					((Form1)this.form).UpdateToolbar();
				}
			}
			else
			{
				Module1.Transition(0, viewid);
			}
			this.Invalidate();
		}

		public void renderLabels()
		{
			Module1.RenderLabels(0);
		}

		public void RenderTime()
		{
			Module1.RenderTime(0);
		}

		public unsafe void importTLE()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = new string(this.config->initialDirectory);
			openFileDialog.Filter = "TLE files (*.txt;*.tle)|*.txt;*.tle|All files (*.*)|*.*";
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.importTLE(openFileDialog.FileName);
			}
		}

		/// <summary>
		/// The satellites of a TLE file come in as a new group; the satellite panel's groups and table
		/// are refreshed. Returns the number added, or -1 after saying that the file could not be read.
		/// </summary>
		public unsafe int importTLE(string path)
		{
			// The ANSI copy lives only for the native call and is freed before added is inspected.
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(path);
			int added = Module1.ImportTLE(0, (sbyte*)intPtr.ToPointer());
			Marshal.FreeHGlobal(intPtr);
			if (added < 0)
			{
				MessageBox.Show(this.form, "Couldn't import satellites from " + path, "TLE Import Error");
				return added;
			}
			if (this.formSats != null)
			{
				((FormSatellites)this.formSats).UpdateSatGroupList();
				((FormSatellites)this.formSats).UpdateSatTable();
			}
			this.renderLabels();
			this.setModified();
			this.Invalidate();
			return added;
		}

		public static void UpdateCloudCover(object obj)
		{
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The timer is disposed before the base releases the text renderer, so no tick is
				// raised into a disposed control.
				this.tmr.Dispose();
				base.Dispose(true);
				return;
			}
			base.Dispose(false);
		}
	}
}
