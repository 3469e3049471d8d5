/*
 * Hosts the program's main window, a maximized borderless form that first shows the intro splash
 * and then docks a Vis view across its whole client area; closing the form stops the view's thread
 * and ends the application.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using sk.allanix.sphere.environment;

namespace sk.allanix.sphere
{
	public class MainForm : System.Windows.Forms.Form
	{

        private Vis view;

   		public MainForm()
		{
			Console.WriteLine("Initializing .NET...");
			InitializeComponent();
			WindowState = FormWindowState.Maximized;
			FormBorderStyle=FormBorderStyle.None;
            view=new Vis();
			view.introscreen=new Intro();
			view.introscreen.Show();
			view.introscreen.BringToFront();
			// Processes pending messages so the splash paints before the rest of setup runs.
			Application.DoEvents();
			
			this.Name = "Sphere";
			this.Text = "Sphere";
			// Reading Handle creates the native window, and that handle is passed to
			// view.sys.myHwnd so window enumeration can leave this form out.
			view.sys.myHwnd=this.Handle;
			view.Parent=this;
			view.Dock=DockStyle.Fill;
			ShowInTaskbar=false;
			BringToFront();
			}

		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 272);
			this.Icon = ((System.Drawing.Icon)(new System.Resources.ResourceManager(typeof(MainForm)).GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.ShowInTaskbar =false;
			this.Load += new System.EventHandler(this.MainForm_Load);

		}

		static void Main() 
		{
			Application.Run(new MainForm());
		}

		protected override void OnClosed(EventArgs e)
			{
			view.disableThread();
			Application.Exit();
			
			}

		private void MainForm_Load(object sender, System.EventArgs e)
		{

		}
		}
}
