/*
 * Modal dialog that asks whether to install a mod from an archive or from a directory. The caller
 * shows it, checks for the DialogResult.OK that the OK handler sets, then reads
 * InstallationSource. Through AcceptButton and CancelButton, Enter triggers OK and Escape triggers
 * the Cancel button. The layout is built in code from auto-sizing panels, so the form fits its
 * localized labels.
 */
using System;
using System.Windows.Forms;

namespace Stalker_Mod_Manager {
  internal class InstallationSourceForm : Form {
    private RadioButton _archiveRadio;
    private Panel _bodyPanel;
    private TableLayoutPanel _bodyTable;
    private Button _cancelButton;
    private Panel _commandPanel;
    private RadioButton _directoryRadio;
    private Button _okButton;

    public InstallationSourceForm () {
      InitializeComponent();
    }

    public InstallationSource InstallationSource {
      get {
        // Neither radio button starts checked, so the result is Directory unless the user picks
        // the archive option.
        return _archiveRadio.Checked
          ? InstallationSource.Archive
          : InstallationSource.Directory;
      }
    }

    private void _okButton_Click (Object sender, EventArgs e) {
      // On a modal form, setting DialogResult already ends ShowDialog; Close is called as well.
      DialogResult = DialogResult.OK;
      Close();
    }

    private void InitializeComponent () {
      _archiveRadio = new RadioButton();
      _bodyPanel = new Panel();
      _bodyTable = new TableLayoutPanel();
      _cancelButton = new Button();
      _commandPanel = new Panel();
      _directoryRadio = new RadioButton();
      _okButton = new Button();
      // Layout is suspended while properties are set so the panels don't reflow on each change.
      // The ResumeLayout and PerformLayout calls at the end apply the layout once.
      _commandPanel.SuspendLayout();
      this.SuspendLayout();
      _archiveRadio.AutoSize = true;
      _archiveRadio.Location = new System.Drawing.Point(12, 12);
      _archiveRadio.Size = new System.Drawing.Size(189, 17);
      _archiveRadio.TabIndex = 0;
      _archiveRadio.TabStop = true;
      // Only the label is localized; the archive extensions are appended as fixed text.
      _archiveRadio.Text = Strings.InstallationSourceFormInstallationSourceArchive + " (*.zip, *.rar)";
      _archiveRadio.UseVisualStyleBackColor = true;
      _bodyPanel.Controls.Add(_bodyTable);
      _bodyPanel.AutoSize = true;
      _bodyPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      // The body panel fills whatever space the bottom-docked command panel leaves, growing to fit
      // the two radio buttons.
      _bodyPanel.Dock = DockStyle.Fill;
      _bodyPanel.Location = new System.Drawing.Point(0, 0);
      _bodyPanel.Padding = new Padding(12);
      _bodyTable.ColumnStyles.Add(new ColumnStyle());
      _bodyTable.Controls.Add(_archiveRadio, 0, 0);
      _bodyTable.Controls.Add(_directoryRadio, 0, 1);
      _bodyTable.RowStyles.Add(new RowStyle());
      _bodyTable.RowStyles.Add(new RowStyle());
      _bodyTable.AutoSize = true;
      _bodyTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _bodyTable.ColumnCount = 1;
      _bodyTable.Dock = DockStyle.Fill;
      _bodyTable.Location = new System.Drawing.Point(12, 12);
      _bodyTable.RowCount = 3;
      _bodyTable.TabIndex = 3;
      // Anchoring to the bottom-right keeps both buttons on the panel's right edge when the form
      // auto-sizes.
      _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _cancelButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      _cancelButton.Location = new System.Drawing.Point(120, 11);
      _cancelButton.Size = new System.Drawing.Size(75, 23);
      _cancelButton.TabIndex = 3;
      _cancelButton.Text = Strings.InstallationSourceFormCancel;
      _cancelButton.UseVisualStyleBackColor = true;
      _commandPanel.Controls.Add(_cancelButton);
      _commandPanel.Controls.Add(_okButton);
      _commandPanel.BackColor = System.Drawing.SystemColors.Control;
      _commandPanel.Dock = DockStyle.Bottom;
      _commandPanel.Location = new System.Drawing.Point(0, 65);
      _commandPanel.Size = new System.Drawing.Size(207, 46);
      _commandPanel.TabIndex = 4;
      _directoryRadio.AutoSize = true;
      _directoryRadio.Location = new System.Drawing.Point(12, 35);
      _directoryRadio.Size = new System.Drawing.Size(159, 17);
      _directoryRadio.TabIndex = 1;
      _directoryRadio.TabStop = true;
      _directoryRadio.Text = Strings.InstallationSourceFormInstallationSourceDirectory;
      _directoryRadio.UseVisualStyleBackColor = true;
      _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _okButton.Location = new System.Drawing.Point(39, 11);
      _okButton.Size = new System.Drawing.Size(75, 23);
      _okButton.TabIndex = 2;
      _okButton.Text = Strings.InstallationSourceFormOK;
      _okButton.UseVisualStyleBackColor = true;
      _okButton.Click += _okButton_Click;
      // The Fill panel is added before the Bottom panel. Under WinForms docking order, the command
      // panel then takes its strip first and the body fills the rest.
      this.Controls.Add(_bodyPanel);
      this.Controls.Add(_commandPanel);
      this.AcceptButton = _okButton;
      // Font-based scaling from a 6×13 base resizes the coordinates above to match other system
      // fonts.
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      // With GrowAndShrink, the ClientSize below is only a starting size and the form fits its
      // content; FixedDialog stops the user from resizing it.
      this.AutoSize = true;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.CancelButton = _cancelButton;
      this.ClientSize = new System.Drawing.Size(260, 114);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = Strings.InstallationSourceFormTitle;
      Experience.MakeDialogBody(this);
      _commandPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
