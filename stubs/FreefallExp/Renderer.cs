// Stand-in for the OpenGL renderer and the window system that the simulator draws with. It keeps
// the display state the program hands it and draws only a black view, a dot per visible satellite
// at the point the engine's projection gives it, and the clock when "time" is on.
using System;
using System.Drawing;

namespace FreefallExp
{
	public struct HDC__
	{
	}

	public struct HGLRC__
	{
	}

	public struct HWND__
	{
	}

	public static unsafe partial class Module1
	{
		static int viewWidth = 1;
		static int viewHeight = 1;
		static Bitmap frame;
		static string timeText = "";

		/// <summary>The device context is the window itself here.</summary>
		public static HDC__* GetDC(HWND__* window)
		{
			return (HDC__*)window;
		}

		public static HGLRC__* CreateContext(HDC__* dc)
		{
			return (HGLRC__*)dc;
		}

		public static void TextRenderInit()
		{
		}

		public static void TextRenderRelease()
		{
		}

		public static void GLResize(int i, int width, int height)
		{
			viewWidth = Math.Max(width, 1);
			viewHeight = Math.Max(height, 1);
		}

		public static void GLRenderScene(int i)
		{
			Init();
			if (frame == null || frame.Width != viewWidth || frame.Height != viewHeight)
			{
				frame = new Bitmap(viewWidth, viewHeight);
			}
			using (Graphics g = Graphics.FromImage(frame))
			{
				g.Clear(Color.Black);
				for (int j = 0; j < numSats; j++)
				{
					iSatModel* m = satModels + j;
					float x, y;
					if (m->visible != 0 && Project(m, out x, out y))
					{
						float r = 1 + m->options[2];
						Color c = Color.FromArgb((int)(Clamp(m->color[0]) * 255), (int)(Clamp(m->color[1]) * 255), (int)(Clamp(m->color[2]) * 255));
						using (Brush b = new SolidBrush(c))
						{
							g.FillEllipse(b, x - r, viewHeight - y - r, 2 * r, 2 * r);
						}
						if (m->selected != 0)
						{
							g.DrawEllipse(Pens.White, x - r - 3, viewHeight - y - r - 3, 2 * r + 6, 2 * r + 6);
						}
					}
				}
				if (config->showTime != 0)
				{
					g.DrawString(timeText, SystemFonts.DefaultFont, Brushes.White, 8, viewHeight - 20);
				}
			}
		}

		static float Clamp(float v)
		{
			return v < 0 ? 0 : v > 1 ? 1 : v;
		}

		public static void SwapBuffers(HDC__* dc)
		{
			if (frame != null && dc != null)
			{
				using (Graphics g = Graphics.FromHwnd((IntPtr)dc))
				{
					g.DrawImageUnscaled(frame, 0, 0);
				}
			}
		}

		public static void RenderTime(int i)
		{
			timeText = TimeText(GetSimulation(0)->surrogateClock);
		}

		public static void RenderLabels(int i)
		{
		}

		public static void readCloudTexture(int i)
		{
		}

		public static void ReconfigureDisplay(int i)
		{
		}

		public static void LoadHRTiles()
		{
		}

		public static void ReloadImportedIcons()
		{
		}

		public static void SetNetwork(int i)
		{
		}

		public static void ReconfigureSpeed(int i)
		{
		}
	}
}
