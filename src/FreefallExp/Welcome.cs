/*
 * A start-up window whose three buttons each close it as a modal dialog with DialogResult OK, Yes
 * or Cancel; the Cancel button stays disabled until timer1 fires 4000 ms after creation. setAbout
 * turns it into an About box with that button enabled at once as an OK button, and hides the other
 * two when showWelcome is zero.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FreefallExp
{
	public class Welcome : Form
	{
		private Button btRegister;

		private Button btPurchase;

		private Button btRunDemo;

		private Timer timer1;

		private IContainer components;

		public Welcome()
		{
			bool constructed = false;
			try
			{
				InitializeComponent();
				btRunDemo.Enabled = false;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(disposing: true);
				}
			}
		}

		public void setAbout(int showWelcome)
		{
			base.Text = "About Freefall";
			btRunDemo.Text = "OK";
			btRunDemo.Enabled = true;
			base.AcceptButton = btRunDemo;
			if (showWelcome == 0)
			{
				btPurchase.Visible = false;
				btRegister.Visible = false;
			}
		}

		private void DisposeComponents()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Welcome));
			btRegister = new Button();
			btPurchase = new Button();
			btRunDemo = new Button();
			timer1 = new Timer(components);
			SuspendLayout();
			btRegister.DialogResult = DialogResult.OK;
			componentResourceManager.ApplyResources(btRegister, "btRegister");
			btRegister.Name = "btRegister";
			btRegister.UseVisualStyleBackColor = true;
			btPurchase.DialogResult = DialogResult.Yes;
			componentResourceManager.ApplyResources(btPurchase, "btPurchase");
			btPurchase.Name = "btPurchase";
			btPurchase.UseVisualStyleBackColor = true;
			btRunDemo.DialogResult = DialogResult.Cancel;
			componentResourceManager.ApplyResources(btRunDemo, "btRunDemo");
			btRunDemo.Name = "btRunDemo";
			btRunDemo.UseVisualStyleBackColor = true;
			timer1.Enabled = true;
			timer1.Interval = 4000;
			timer1.Tick += new EventHandler(timer1_Tick);
			componentResourceManager.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ControlBox = false;
			base.Controls.Add(btRunDemo);
			base.Controls.Add(btPurchase);
			base.Controls.Add(btRegister);
			base.DoubleBuffered = true;
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "Welcome";
			base.ShowInTaskbar = false;
			ResumeLayout(false);
		}

		/// <summary>
		/// Runs once: it enables the button and stops the timer.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			btRunDemo.Enabled = true;
			timer1.Enabled = false;
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeComponents();
					return;
				}
				finally
				{
					base.Dispose(disposing: true);
				}
			}
			base.Dispose(disposing: false);
		}
	}
}
