/*
 * Shows a fixed-size dialog that reads the add-on's four options from the "Config" section of
 * MyVolume.xml when it is built, and writes them back when Save and Close is clicked. The picture
 * and radio-button handlers keep the learning-mode checkbox and the red steps label in line with
 * the chosen volume control. Choosing MediaPortal widens the form to 500 pixels, and choosing the
 * receiver narrows it to 320. The plugin class reads the same section and key names at startup, so
 * the names must match exactly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Profile;

namespace MyVolume
{
    public class MyVolumeSetup : Form
    {
        /// <summary>
        /// Owns the tooltip, so Dispose releases it along with the form.
        /// </summary>
        private IContainer components;
        private NumericUpDown numericUpDownStop;
        private Label lblStop;
        private ToolTip toolTipStop;
        private Button btnSaveClose;
        private GroupBox groupBox1;
        private RadioButton rbtnMP;
        private RadioButton rbtnReceiver;
        private PictureBox picReceiver;
        private PictureBox picMP;
        private GroupBox groupBox2;
        private CheckBox chkboxLearningMode;
        private Label lblSteps;
        private CheckBox chkboxStream;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the stop-delay spinner to a range of 1 to 3600000 ms, starting at 1. The receiver
        /// radio starts checked, learning mode starts disabled and the steps label starts hidden,
        /// matching the receiver state before loadConfig runs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (MyVolumeSetup));
            numericUpDownStop = new System.Windows.Forms.NumericUpDown();
            lblStop = new System.Windows.Forms.Label();
            toolTipStop = new System.Windows.Forms.ToolTip(components);
            chkboxLearningMode = new System.Windows.Forms.CheckBox();
            chkboxStream = new System.Windows.Forms.CheckBox();
            btnSaveClose = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            rbtnMP = new System.Windows.Forms.RadioButton();
            picMP = new System.Windows.Forms.PictureBox();
            rbtnReceiver = new System.Windows.Forms.RadioButton();
            picReceiver = new System.Windows.Forms.PictureBox();
            groupBox2 = new System.Windows.Forms.GroupBox();
            lblSteps = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize) (numericUpDownStop)).BeginInit();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (picMP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (picReceiver)).BeginInit();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // numericUpDownStop
            // 
            numericUpDownStop.Location = new System.Drawing.Point(9, 14);
            numericUpDownStop.Maximum = new decimal(new int[]
                {
                    3600000,
                    0,
                    0,
                    0
                });
            numericUpDownStop.Minimum = new decimal(new int[]
                {
                    1,
                    0,
                    0,
                    0
                });
            numericUpDownStop.Name = "numericUpDownStop";
            numericUpDownStop.Size = new System.Drawing.Size(57, 20);
            numericUpDownStop.TabIndex = 1;
            toolTipStop.SetToolTip(numericUpDownStop,
                                   "Delay in ms, between stop TV/Radio and load the default sound volume.");
            numericUpDownStop.Value = new decimal(new int[]
                {
                    1,
                    0,
                    0,
                    0
                });
            // 
            // lblStop
            // 
            lblStop.AutoSize = true;
            lblStop.Location = new System.Drawing.Point(72, 16);
            lblStop.Name = "lblStop";
            lblStop.Size = new System.Drawing.Size(70, 13);
            lblStop.TabIndex = 2;
            lblStop.Text = "delay on stop";
            // 
            // chkboxLearningMode
            // 
            chkboxLearningMode.AutoSize = true;
            chkboxLearningMode.Enabled = false;
            chkboxLearningMode.Location = new System.Drawing.Point(9, 40);
            chkboxLearningMode.Name = "chkboxLearningMode";
            chkboxLearningMode.Size = new System.Drawing.Size(92, 17);
            chkboxLearningMode.TabIndex = 3;
            chkboxLearningMode.Text = "learning mode";
            toolTipStop.SetToolTip(chkboxLearningMode,
                                   "If learning mode is enabled, you can adjust the sound volume with \"MediaPortal\" mode.\r\nOtherwise you adjust the Master Volume inside of Media Portal.");
            chkboxLearningMode.UseVisualStyleBackColor = true;
            // 
            // chkboxStream
            // 
            chkboxStream.AutoSize = true;
            chkboxStream.Location = new System.Drawing.Point(9, 60);
            chkboxStream.Name = "chkboxStream";
            chkboxStream.Size = new System.Drawing.Size(105, 17);
            chkboxStream.TabIndex = 4;
            chkboxStream.Text = "consider streams";
            toolTipStop.SetToolTip(chkboxStream,
                                   "With this option you save the sound volume for streaming sources as well.");
            chkboxStream.UseVisualStyleBackColor = true;
            // 
            // btnSaveClose
            // 
            btnSaveClose.Location = new System.Drawing.Point(159, 261);
            btnSaveClose.Name = "btnSaveClose";
            btnSaveClose.Size = new System.Drawing.Size(148, 23);
            btnSaveClose.TabIndex = 5;
            btnSaveClose.Text = "Save and Close";
            btnSaveClose.UseVisualStyleBackColor = true;
            btnSaveClose.Click += new System.EventHandler(btnSaveClose_Click);
            // 
            // groupBox1
            // 
            groupBox1.BackColor = System.Drawing.SystemColors.Control;
            groupBox1.Controls.Add(rbtnMP);
            groupBox1.Controls.Add(picMP);
            groupBox1.Controls.Add(rbtnReceiver);
            groupBox1.Controls.Add(picReceiver);
            groupBox1.Location = new System.Drawing.Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(141, 272);
            groupBox1.TabIndex = 6;
            groupBox1.TabStop = false;
            groupBox1.Text = "Master Volume via";
            // 
            // rbtnMP
            // 
            rbtnMP.AutoSize = true;
            rbtnMP.Location = new System.Drawing.Point(10, 132);
            rbtnMP.Name = "rbtnMP";
            rbtnMP.Size = new System.Drawing.Size(81, 17);
            rbtnMP.TabIndex = 1;
            rbtnMP.Text = "MediaPortal";
            rbtnMP.UseVisualStyleBackColor = true;
            rbtnMP.CheckedChanged += new System.EventHandler(rbtnMP_CheckedChanged);
            // 
            // picMP
            // 
            picMP.Image = global::MyVolume.Properties.Resources.hover_remote;
            picMP.Location = new System.Drawing.Point(2, 127);
            picMP.Name = "picMP";
            picMP.Size = new System.Drawing.Size(137, 137);
            picMP.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            picMP.TabIndex = 3;
            picMP.TabStop = false;
            picMP.Click += new System.EventHandler(picMP_Click);
            // 
            // rbtnReceiver
            // 
            rbtnReceiver.AutoSize = true;
            rbtnReceiver.Checked = true;
            rbtnReceiver.Location = new System.Drawing.Point(10, 25);
            rbtnReceiver.Name = "rbtnReceiver";
            rbtnReceiver.Size = new System.Drawing.Size(125, 17);
            rbtnReceiver.TabIndex = 0;
            rbtnReceiver.TabStop = true;
            rbtnReceiver.Text = "external AV-Receiver";
            rbtnReceiver.UseVisualStyleBackColor = true;
            // 
            // picReceiver
            // 
            picReceiver.Image = global::MyVolume.Properties.Resources.hifi_icon;
            picReceiver.Location = new System.Drawing.Point(2, 14);
            picReceiver.Name = "picReceiver";
            picReceiver.Size = new System.Drawing.Size(137, 137);
            picReceiver.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            picReceiver.TabIndex = 2;
            picReceiver.TabStop = false;
            picReceiver.Click += new System.EventHandler(picReceiver_Click);
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(chkboxStream);
            groupBox2.Controls.Add(chkboxLearningMode);
            groupBox2.Controls.Add(lblStop);
            groupBox2.Controls.Add(numericUpDownStop);
            groupBox2.Location = new System.Drawing.Point(159, 12);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(148, 83);
            groupBox2.TabIndex = 7;
            groupBox2.TabStop = false;
            groupBox2.Text = "Options";
            // 
            // lblSteps
            // 
            lblSteps.AutoSize = true;
            lblSteps.ForeColor = System.Drawing.Color.Red;
            lblSteps.Location = new System.Drawing.Point(161, 105);
            lblSteps.Name = "lblSteps";
            lblSteps.Size = new System.Drawing.Size(313, 143);
            lblSteps.TabIndex = 8;
            lblSteps.Text = resources.GetString("lblSteps.Text");
            lblSteps.Visible = false;
            // 
            // MyVolumeSetup
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(314, 290);
            Controls.Add(lblSteps);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(btnSaveClose);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MyVolumeSetup";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "MyVolume - Setup";
            ((System.ComponentModel.ISupportInitialize) (numericUpDownStop)).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (picMP)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (picReceiver)).EndInit();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        public MyVolumeSetup()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it writes into the controls. Setting rbtnMP
            // there fires rbtnMP_CheckedChanged, so the width and the learning-mode state follow
            // the loaded choice.
            loadConfig();
        }

        private void btnSaveClose_Click(object sender, EventArgs e)
        {
            using (Settings writer = new Settings(Config.GetFile(Config.Dir.Config, "MyVolume.xml"), false))
            {
                try
                {
                    // Stored as the spinner's decimal value, which the plugin reads back with
                    // Convert.ToInt32 as the timer interval in milliseconds.
                    writer.SetValue("Config", "delay on stop", numericUpDownStop.Value);
                    // True means the external receiver, and the plugin then drives VolumeHandler
                    // instead of the mixer.
                    writer.SetValue("Config", "Master Volume External", rbtnReceiver.Checked);
                    writer.SetValue("Config", "learning mode", chkboxLearningMode.Checked);
                    writer.SetValue("Config", "consider streams", chkboxStream.Checked);
                    Log.Debug("MyVolume: Config saved!");
                }
                catch (Exception ex)
                {
                    // A failed write is only logged; the form still closes.
                    Log.Error("MyVolume: " + ex);
                }
            }
            Close();
        }

        private void loadConfig()
        {
            using (Settings reader = new Settings(Config.GetFile(Config.Dir.Config, "MyVolume.xml"), false))
            {
                try
                {
                    // A stored value outside 1 to 3600000, such as 0, makes the spinner throw. The
                    // catch below then skips the remaining keys, which keep their designer
                    // defaults.
                    numericUpDownStop.Value = (Convert.ToInt32(reader.GetValue("Config", "delay on stop")));
                    rbtnReceiver.Checked = (Convert.ToBoolean(reader.GetValue("Config", "Master Volume External")));
                    // Setting only rbtnReceiver to false would leave neither radio checked, so
                    // rbtnMP is set explicitly.
                    rbtnMP.Checked = !rbtnReceiver.Checked;
                    // Read after the radio buttons so that rbtnMP_CheckedChanged, which clears
                    // learning mode when rbtnMP is unchecked, cannot overwrite the loaded value.
                    chkboxLearningMode.Checked = (Convert.ToBoolean(reader.GetValue("Config", "learning mode")));
                    chkboxStream.Checked = (Convert.ToBoolean(reader.GetValue("Config", "consider streams")));

                    Log.Debug("MyVolume: Config loaded!");
                }
                catch (Exception ex)
                {
                    Log.Error(
                        "MyVolume: Config loaded failed! Maybe the first run with an old file version, press \"Save and Close\" in MyVolume Setup and re-run");
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The picture acts as a larger click target for its radio button. The width and label
        /// lines repeat what rbtnMP_CheckedChanged does when the selection actually changes.
        /// </summary>
        private void picReceiver_Click(object sender, EventArgs e)
        {
            rbtnReceiver.Checked = true;
            lblSteps.Visible = false;
            Width = 320;
        }

        private void picMP_Click(object sender, EventArgs e)
        {
            rbtnMP.Checked = true;
            lblSteps.Visible = true;
            Width = 500;
        }

        /// <summary>
        /// Fires both when rbtnMP becomes checked and when it becomes unchecked. The unchecked
        /// branch also clears learning mode, so learning mode can only be saved as true while the
        /// MediaPortal control is chosen.
        /// </summary>
        private void rbtnMP_CheckedChanged(object sender, EventArgs e)
        {
            if (rbtnMP.Checked)
            {
                chkboxLearningMode.Enabled = true;
                lblSteps.Visible = true;
                Width = 500;
            }
            else
            {
                chkboxLearningMode.Enabled = false;
                chkboxLearningMode.Checked = false;
                lblSteps.Visible = false;
                Width = 320;
            }
        }
    }
}
