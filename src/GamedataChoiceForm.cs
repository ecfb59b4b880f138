/*
 * Asks the user to pick one of several gamedata folder paths: the constructor adds one auto-sized
 * radio button per path to the single-column table that InitializeComponent has built, and Path
 * reads back the text of the checked one after the dialog closes with OK or Cancel.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Nemerle.Core;

namespace Stalker_Mod_Manager {
  internal class GamedataChoiceForm : Form {
    private Panel _bodyPanel;
    private TableLayoutPanel _bodyTable;
    private Button _cancelButton;
    private Panel _commandPanel;
    private Button _okButton;

    public GamedataChoiceForm (list<String> paths) {
      InitializeComponent();
      foreach (String path in paths) {
        RadioButton radio = new RadioButton();
        radio.AutoSize = true;
        // Controls.Count is zero only before the first add, so the first path starts checked;
        // radio buttons sharing a parent uncheck each other.
        radio.Checked = 0 == _bodyTable.Controls.Count;
        radio.Text = path;
        radio.UseVisualStyleBackColor = true;
        _bodyTable.Controls.Add(radio);
      }
    }

    public String Path {
      // With an empty path list there is no radio button, and First throws
      // InvalidOperationException.
      get { return _bodyTable.Controls.OfType<RadioButton>().First(radio => radio.Checked).Text; }
    }

    private void InitializeComponent () {
      _bodyPanel = new Panel();
      _bodyTable = new TableLayoutPanel();
      _cancelButton = new Button();
      _commandPanel = new Panel();
      _okButton = new Button();
      _commandPanel.SuspendLayout();
      this.SuspendLayout();
      _bodyPanel.Controls.Add(_bodyTable);
      _bodyPanel.AutoSize = true;
      _bodyPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _bodyPanel.Dock = DockStyle.Fill;
      _bodyPanel.Padding = new Padding(12);
      _bodyTable.AutoSize = true;
      _bodyTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _bodyTable.ColumnCount = 1;
      _bodyTable.Dock = DockStyle.Fill;
      _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _cancelButton.DialogResult = DialogResult.Cancel;
      // Both buttons sit at fixed points anchored bottom-right in the command panel, so they stay
      // at its right edge as the form widens.
      _cancelButton.Location = new System.Drawing.Point(120, 11);
      _cancelButton.Size = new System.Drawing.Size(75, 23);
      _cancelButton.Text = Strings.InstallationSourceFormCancel;
      _cancelButton.UseVisualStyleBackColor = true;
      _commandPanel.Controls.Add(_cancelButton);
      _commandPanel.Controls.Add(_okButton);
      _commandPanel.BackColor = System.Drawing.SystemColors.Control;
      _commandPanel.Dock = DockStyle.Bottom;
      _commandPanel.Size = new System.Drawing.Size(207, 46);
      _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _okButton.DialogResult = DialogResult.OK;
      _okButton.Location = new System.Drawing.Point(39, 11);
      _okButton.Size = new System.Drawing.Size(75, 23);
      _okButton.Text = Strings.InstallationSourceFormOK;
      _okButton.UseVisualStyleBackColor = true;
      this.Controls.Add(_bodyPanel);
      this.Controls.Add(_commandPanel);
      // Enter clicks OK and Esc clicks Cancel; each button's DialogResult closes the form with
      // that result.
      this.AcceptButton = _okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      // GrowOnly keeps the form from shrinking below the 260-wide client size set below, while
      // long paths can still widen it.
      this.AutoSizeMode = AutoSizeMode.GrowOnly;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.CancelButton = _cancelButton;
      this.ClientSize = new System.Drawing.Size(260, 46);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = Strings.GamedataChoiceFormTitle;
      Experience.MakeDialogBody(this);
      _commandPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
