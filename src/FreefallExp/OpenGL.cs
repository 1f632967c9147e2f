/*
 * A WinForms control hosts a native OpenGL surface through Module1. It takes the window's device
 * context, creates a GL context on it, and paints each frame by rendering the scene and swapping
 * buffers. Derived classes set reconfigureDisplay to ask for a display rebuild on the next paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
namespace FreefallExp
{
	public partial class OpenGL : Control
	{
		private unsafe HDC__* m_hDC;

		private unsafe HGLRC__* m_hglrc;

		protected int reconfigureDisplay;

		public unsafe OpenGL()
		{
			bool constructed = false;
			try
			{
				this.reconfigureDisplay = 0;
				Module1.TextRenderInit();
				// Reading base.Handle forces the window handle to be created. If no DC is
				// returned, no GL context is made and construction still counts as successful.
				HDC__* hdc = Module1.GetDC((HWND__*)(void*)base.Handle);
				this.m_hDC = hdc;
				if (hdc == null)
				{
					constructed = true;
				}
				else
				{
					this.MySetPixelFormat(hdc);
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		private unsafe void MySetPixelFormat(HDC__* hdc)
		{
			this.m_hglrc = Module1.CreateContext(hdc);
		}

		public virtual void Render()
		{
			Module1.GLRenderScene(0);
		}

		public unsafe void SwapOpenGLBuffers()
		{
			Module1.SwapBuffers(this.m_hDC);
		}

		private void releaseTextRender()
		{
			Module1.TextRenderRelease();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Value 2 also reloads the cloud texture. Any positive value triggers one reconfigure,
			// resets the flag and loads tiles on the thread pool.
			if (this.reconfigureDisplay == 2)
			{
				Module1.readCloudTexture(1);
			}
			if (this.reconfigureDisplay > 0)
			{
				Module1.ReconfigureDisplay(0);
				this.reconfigureDisplay = 0;
				ThreadPool.QueueUserWorkItem(OpenGL.LoadHRT);
			}
			this.Render();
			this.SwapOpenGLBuffers();
		}

		/// <summary>
		/// Left empty so that WinForms does not erase the area before the GL frame is drawn.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnResize(EventArgs e)
		{
			Module1.GLResize(0, base.Size.Width, base.Size.Height);
		}

		public static void LoadHRT(object obj)
		{
			Module1.LoadHRTiles();
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The base is disposed even if releasing the text renderer throws.
				try
				{
					this.releaseTextRender();
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			base.Dispose(false);
		}
	}
}
