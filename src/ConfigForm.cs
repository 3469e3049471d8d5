/*
 * Builds a fixed tool-window settings form that is centered, hidden from the taskbar and drawn at
 * 80% opacity, with its appearance set by InitializeComponent from the constructor.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace sk.allanix.sphere
{
	public class ConfigForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;

		public ConfigForm()
		{
			InitializeComponent();
			}
		protected override void Dispose( bool disposing )
		{
			if( disposing ){
				if (components != null) {
					components.Dispose();
					}
				}
			base.Dispose( disposing );
			}

		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);

			this.ClientSize = new System.Drawing.Size(554, 344);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(new System.Resources.ResourceManager(typeof(ConfigForm)).GetObject("$this.Icon")));
			this.Name = "ConfigForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ShowInTaskbar=false;
			this.Text = "Sphere";
			this.Opacity=0.8;
			}

		}
	}
