using NUnit.Framework;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FreefallExp
{
	/// <summary>
	/// Runs once before every FreefallExp test: the per-user data (preferences, imported icons) goes
	/// to a fresh folder, so the tests neither read nor change the user's own.
	/// </summary>
	[SetUpFixture]
	public class TestSetup
	{
		[OneTimeSetUp]
		public void UseTemporaryUserFolder()
		{
			string home = Path.Combine(Path.GetTempPath(), "freefallexp-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
		}
	}

	/// <summary>
	/// Reaches the forms' private handlers and controls the way a click does, and answers the modal
	/// dialogs that a handler opens.
	/// </summary>
	public static class TestUtil
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public static object Invoke(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(method, Any);
			try
			{
				return m.Invoke(target, args.Length == 0 && m.GetParameters().Length == 2 ? new object[] { null, EventArgs.Empty } : args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>2026-01-01 00:30 UTC, when the ISS is in view in the "Whole Earth" scene.</summary>
		public const long IssInView = 1767227400;

		/// <summary>
		/// The simulation clock set and every satellite moved to it, so that what is in view does
		/// not hang on the hour the tests run at.
		/// </summary>
		public static unsafe void SetClock(long clock)
		{
			Module1.GetSimulation(0)->surrogateClock = clock;
			Module1.GetConfig(0)->julianDay = clock;
			Module1.step(0);
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, Any).GetValue(target);
		}

		/// <summary>
		/// Runs the action and closes every modal dialog it opens with the given result; returns the
		/// first dialog's caption and the texts of its controls (Mono draws a message box's message
		/// itself, so that is not among them).
		/// </summary>
		public static string AnswerDialogs(Action action, DialogResult answer = DialogResult.OK)
		{
			string seen = null;
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.Modal)
					{
						if (seen == null)
						{
							seen = f.Text + "\n" + Texts(f);
						}
						f.DialogResult = answer;
						f.Close();
						break;
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return seen;
		}

		static string Texts(Control c)
		{
			string s = "";
			foreach (Control child in c.Controls)
			{
				s += child.Text + "\n" + Texts(child);
			}
			return s;
		}
	}
}
