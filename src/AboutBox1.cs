/*
 * Builds a fixed dialog that shows the program name and the executing assembly's major.minor.build
 * version, with an OK button.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Synorix.NesTracker
{
	/// <summary>
	/// Help > About: the program's name and version.
	/// </summary>
	internal class AboutBox1 : Form
	{
		private Label lblName;
		private Label lblVersion;
		private Button btnOk;

		public AboutBox1()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			this.lblName = new Label();
			this.lblVersion = new Label();
			this.btnOk = new Button();
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
			this.lblName.Location = new Point(20, 16);
			this.lblName.Text = "NesTracker";
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new Point(22, 50);
			this.lblVersion.Text = "Version " + version.Major + "." + version.Minor + "." + version.Build;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(150, 80);
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.Text = "OK";
			// 
			// AboutBox1
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new Size(240, 115);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About NesTracker";
		}
	}
}
