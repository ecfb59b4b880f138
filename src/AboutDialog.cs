/*
 * Builds a fixed-size About box showing the assembly's title, its version behind a localized
 * label, a description, and an OK button.
 */
namespace Stalker_Mod_Manager {

using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

internal class AboutDialog : Form {
    private Panel _bodyPanel;
    private TableLayoutPanel _bodyTable;
    private Panel _commandPanel;
    private Label _descriptionLabel;
    private Button _okButton;
    private Label _titleLabel;
    private Label _versionLabel;

    private void InitializeComponent() {
        Assembly assembly = Assembly.GetExecutingAssembly();
        var title = (AssemblyTitleAttribute) Attribute.GetCustomAttribute(assembly,
                typeof(AssemblyTitleAttribute));

        _bodyPanel = new Panel();
        _bodyTable = new TableLayoutPanel();
        _commandPanel = new Panel();
        _descriptionLabel = new Label();
        _okButton = new Button();
        _titleLabel = new Label();
        _versionLabel = new Label();

        _commandPanel.SuspendLayout();
        _bodyTable.SuspendLayout();
        _bodyPanel.SuspendLayout();
        SuspendLayout();

        _titleLabel.AutoSize = true;
        _titleLabel.Margin = new Padding(0, 0, 0, 11);
        _titleLabel.Text = title.Title;
        Experience.MakeDialogMain(_titleLabel);

        _versionLabel.AutoSize = true;
        _versionLabel.Text = L10n.Strings[1] + " " + assembly.GetName().Version;

        _descriptionLabel.AutoSize = true;
        _descriptionLabel.Text = L10n.Strings[2];

        _okButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
        _okButton.DialogResult = DialogResult.OK;
        _okButton.Location = new Point(241, 12);
        _okButton.Size = new Size(75, 23);
        _okButton.Text = L10n.Strings[3];
        _okButton.UseVisualStyleBackColor = true;

        _commandPanel.Controls.Add(_okButton);
        _commandPanel.BackColor = SystemColors.Control;
        _commandPanel.Dock = DockStyle.Bottom;
        _commandPanel.Size = new Size(328, 47);

        _bodyTable.Controls.Add(_titleLabel, 0, 0);
        _bodyTable.Controls.Add(_versionLabel, 0, 1);
        _bodyTable.Controls.Add(_descriptionLabel, 0, 2);
        _bodyTable.AutoSize = true;
        _bodyTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _bodyTable.ColumnCount = 1;
        _bodyTable.Dock = DockStyle.Fill;
        _bodyTable.RowCount = 3;

        _bodyPanel.Controls.Add(_bodyTable);
        _bodyPanel.AutoSize = true;
        _bodyPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _bodyPanel.Dock = DockStyle.Fill;
        _bodyPanel.Padding = new Padding(12);

        Controls.Add(_bodyPanel);
        Controls.Add(_commandPanel);

        AcceptButton = _okButton;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackColor = SystemColors.Window;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = L10n.Strings[0];
        Experience.MakeDialogBody(this);

        _commandPanel.ResumeLayout(false);
        _bodyTable.ResumeLayout(false);
        _bodyTable.PerformLayout();
        _bodyPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    public AboutDialog() {
        InitializeComponent();
    }
}

}
