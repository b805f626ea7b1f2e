/*
 * Builds a fixed dialog of three labels and an OK button, and fills in the trial label when the
 * box is made.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BxShadow
{
  /// <summary>
  /// The About box: the program's name and version, its author, and the days left of the trial.
  /// </summary>
  public class AboutBox : Form
  {
    private Label label_Version;
    private Label label_Author;
    private Label label_Trial;
    private Button button_OK;

    public AboutBox()
    {
      InitializeComponent();
      // This has to come after InitializeComponent, which creates label_Trial. checkTrial also
      // records a first start if none exists yet.
      this.label_Trial.Text = TrialLabelUpdater.LabelText(new TrialChecker().checkTrial());
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.label_Version = new Label();
      this.label_Author = new Label();
      this.label_Trial = new Label();
      this.button_OK = new Button();
      this.SuspendLayout();
      // 
      // label_Version
      // 
      this.label_Version.AutoSize = true;
      this.label_Version.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, 0);
      this.label_Version.ForeColor = Color.Navy;
      this.label_Version.Location = new Point(24, 20);
      this.label_Version.Name = "label_Version";
      this.label_Version.TabIndex = 0;
      this.label_Version.Text = "BxShadow version 1.2";
      // 
      // label_Author
      // 
      this.label_Author.AutoSize = true;
      this.label_Author.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Italic, GraphicsUnit.Point, 0);
      this.label_Author.ForeColor = Color.Navy;
      this.label_Author.Location = new Point(24, 50);
      this.label_Author.Name = "label_Author";
      this.label_Author.TabIndex = 1;
      this.label_Author.Text = "Designed and created by ©Jordan Blake.";
      // 
      // label_Trial
      // 
      this.label_Trial.AutoSize = true;
      this.label_Trial.ForeColor = Color.OrangeRed;
      this.label_Trial.Location = new Point(24, 80);
      this.label_Trial.Name = "label_Trial";
      this.label_Trial.TabIndex = 2;
      // 
      // button_OK
      // 
      this.button_OK.DialogResult = DialogResult.OK;
      this.button_OK.Location = new Point(270, 116);
      this.button_OK.Name = "button_OK";
      this.button_OK.Size = new Size(90, 32);
      this.button_OK.TabIndex = 3;
      this.button_OK.Text = "OK";
      this.button_OK.UseVisualStyleBackColor = true;
      // 
      // AboutBox
      // 
      this.AcceptButton = this.button_OK;
      this.AutoScaleDimensions = new SizeF(9F, 20F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.LightSteelBlue;
      this.ClientSize = new Size(384, 164);
      this.Controls.Add(this.label_Version);
      this.Controls.Add(this.label_Author);
      this.Controls.Add(this.label_Trial);
      this.Controls.Add(this.button_OK);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AboutBox";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "About BxShadow";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
