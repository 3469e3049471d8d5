/*
 * Builds a borderless, black, screen-centered splash form whose only control is a picture box
 * loaded from the form's resources, with layout suspended while the picture box is added.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace sk.allanix.sphere
{
	public class Intro : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.MainMenu mainMenu1;

		private System.ComponentModel.Container components = null;
		public Intro()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(new System.Resources.ResourceManager(typeof(Intro)).GetObject("pictureBox1.Image")));
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(216, 256);
			this.pictureBox1.Location = new System.Drawing.Point(0,1);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop=false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(215, 236);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(new System.Resources.ResourceManager(typeof(Intro)).GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Intro";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SphereXP";
			this.BackColor=Color.Black;
			this.ResumeLayout(false);

		}
	}
}
