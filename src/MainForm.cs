/*
 * Shows the installed mods in a list and details of the selected mod in a side panel, and routes
 * install, uninstall, enable and disable requests to MainFormService. Each list item's Tag holds a
 * tuple of the item's position at insertion and its ModInfo, and the handlers read the ModInfo
 * back from there. Install, uninstall and toggle first run GameDetector.CheckGame and disable the
 * whole form while the service call runs. The constructor builds the controls, sizes the side
 * panel and then fills the list through UpdateModInfo.
 */
namespace Stalker_Mod_Manager {

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

internal class MainForm : Form {
    private ToolStripButton _aboutButton;
    private ToolStripButton _installModButton;
    private SplitContainer _mainSplit;
    private ToolStrip _mainToolbar;
    private TextBox _modDescriptionBox;
    private CheckBox _modEnabledCheck;
    private PictureBox _modImageBox;
    private ToolStripComboBox _modListModeDropdown;
    private ListView _modListView;
    /// <summary>
    /// Each column pairs a title with a key taking the item's index and ModInfo; the last argument
    /// maps an item to its index.
    /// </summary>
    private ListViewHeader<Nemerle.Builtins.Tuple<int, ModInfo>> _modListViewHeader;
    private ImageList _modListViewImages;
    private TableLayoutPanel _modPropertiesPanel;
    private Label _modTitleLabel;
    private ToolStripSeparator _toolStripSeparator1;
    private ToolStripButton _uninstallModButton;

    private readonly MainFormService _app;
    /// <summary>
    /// Folder last confirmed in the directory dialog, used as its starting path next time; null
    /// until the first confirmed choice.
    /// </summary>
    private string _lastInstallSourceDir;

    /// <summary>
    /// ClientSize height is width times 0.618, so 600 gives 370 after truncation. The dropdown's
    /// SelectedIndex is set before its handler is attached, so the list keeps its default view
    /// until the user picks a mode.
    /// </summary>
    private void InitializeComponent() {
        int width = 600;

        _aboutButton = new ToolStripButton();
        _installModButton = new ToolStripButton();
        _mainSplit = new SplitContainer();
        _mainToolbar = new ToolStrip();
        _modDescriptionBox = new TextBox();
        _modEnabledCheck = new CheckBox();
        _modImageBox = new PictureBox();
        _modListModeDropdown = new ToolStripComboBox();
        _modListView = new ListView();
        _modListViewImages = new ImageList();
        _modPropertiesPanel = new TableLayoutPanel();
        _modTitleLabel = new Label();
        _toolStripSeparator1 = new ToolStripSeparator();
        _uninstallModButton = new ToolStripButton();

        ((ISupportInitialize) _modImageBox).BeginInit();
        _mainSplit.Panel1.SuspendLayout();
        _mainSplit.Panel2.SuspendLayout();
        _mainSplit.SuspendLayout();
        _mainToolbar.SuspendLayout();
        _modPropertiesPanel.SuspendLayout();
        SuspendLayout();

        _aboutButton.Alignment = ToolStripItemAlignment.Right;
        _aboutButton.AutoSize = true;
        _aboutButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
        _aboutButton.Text = L10n.Strings[4];
        _aboutButton.Click += _aboutButton_Click;

        _mainSplit.Dock = DockStyle.Fill;
        _mainSplit.FixedPanel = FixedPanel.Panel2;
        _mainSplit.Location = new Point(0, 25);
        _mainSplit.Panel1.Controls.Add(_modListView);
        _mainSplit.Panel2.Controls.Add(_modPropertiesPanel);
        _mainSplit.Size = new Size(width, 450);
        _mainSplit.SplitterDistance = 340;
        _mainSplit.TabIndex = 0;

        _modListView.AllowDrop = true;
        _modListView.Dock = DockStyle.Fill;
        _modListView.FullRowSelect = true;
        _modListView.HideSelection = false;
        _modListView.LargeImageList = _modListViewImages;
        _modListView.Location = new Point(0, 0);
        _modListView.MultiSelect = false;
        _modListView.Size = new Size(307, 450);
        _modListView.TabIndex = 0;
        _modListView.UseCompatibleStateImageBehavior = false;
        _modListView.SelectedIndexChanged += _modListView_SelectedIndexChanged;

        _modListViewHeader = new ListViewHeader<Nemerle.Builtins.Tuple<int, ModInfo>>(
                _modListView,
                new[] {
                    Column(L10n.Strings[5], (_, mod) => mod.meta.Name),
                    Column(L10n.Strings[6], (_, mod) => mod.meta.Version),
                    Column(L10n.Strings[7], (_, mod) => mod.meta.Author),
                    Column(L10n.Strings[8], (_, mod) => mod.meta.Description),
                    Column(L10n.Strings[9], (_, mod) => mod.active)
                },
                new ModFunction<int>((index, _) => index));

        _modListViewImages.ColorDepth = ColorDepth.Depth24Bit;
        _modListViewImages.ImageSize = new Size(64, 64);
        _modListViewImages.TransparentColor = Color.Transparent;

        _modImageBox.Location = new Point(3, 48);
        _modImageBox.Size = new Size(183, 163);
        _modImageBox.TabIndex = 0;
        _modImageBox.TabStop = false;
        _modImageBox.Visible = false;
        _modImageBox.SizeMode = PictureBoxSizeMode.CenterImage;

        _modTitleLabel.AutoEllipsis = true;
        _modTitleLabel.Location = new Point(3, 0);
        _modTitleLabel.Size = new Size(183, 45);
        _modTitleLabel.TabIndex = 0;
        _modTitleLabel.TextAlign = ContentAlignment.MiddleCenter;
        Experience.MakeDialogMain(_modTitleLabel);

        _modEnabledCheck.AutoSize = true;
        _modEnabledCheck.Location = new Point(3, 296);
        _modEnabledCheck.Size = new Size(98, 17);
        _modEnabledCheck.TabIndex = 5;
        _modEnabledCheck.Text = L10n.Strings[10];
        _modEnabledCheck.UseVisualStyleBackColor = true;
        _modEnabledCheck.Click += _modEnabledCheck_Click;

        _mainToolbar.Items.AddRange(new ToolStripItem[] {
            _installModButton, _uninstallModButton, _toolStripSeparator1,
            _modListModeDropdown, _aboutButton
        });
        _mainToolbar.Location = new Point(0, 0);
        _mainToolbar.Size = new Size(521, 25);
        _mainToolbar.TabIndex = 1;

        _installModButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
        _installModButton.Size = new Size(51, 22);
        _installModButton.Text = L10n.Strings[11];
        _installModButton.Click += _installModButton_Click;

        _uninstallModButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
        _uninstallModButton.Enabled = false;
        _uninstallModButton.Size = new Size(57, 22);
        _uninstallModButton.Text = L10n.Strings[12];
        _uninstallModButton.Click += _uninstallModButton_Click;

        _toolStripSeparator1.Size = new Size(6, 25);

        _modPropertiesPanel.Controls.Add(_modTitleLabel, 0, 0);
        _modPropertiesPanel.Controls.Add(_modImageBox, 0, 1);
        _modPropertiesPanel.Controls.Add(_modDescriptionBox, 0, 2);
        _modPropertiesPanel.Controls.Add(_modEnabledCheck, 0, 3);
        _modPropertiesPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 1f));
        _modPropertiesPanel.RowStyles.Add(new RowStyle());
        _modPropertiesPanel.RowStyles.Add(new RowStyle());
        _modPropertiesPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 1f));
        _modPropertiesPanel.RowStyles.Add(new RowStyle());
        _modPropertiesPanel.AutoSize = false;
        _modPropertiesPanel.ColumnCount = 1;
        _modPropertiesPanel.Dock = DockStyle.Fill;
        _modPropertiesPanel.TabIndex = 6;
        _modPropertiesPanel.SizeChanged += _modPropertiesPanel_SizeChanged;
        ClearInfoPanel();

        _modDescriptionBox.AutoSize = true;
        _modDescriptionBox.Multiline = true;
        _modDescriptionBox.ReadOnly = true;
        _modDescriptionBox.ScrollBars = ScrollBars.Vertical;
        _modDescriptionBox.WordWrap = true;
        _modDescriptionBox.Dock = DockStyle.Fill;
        _modDescriptionBox.TabIndex = 6;

        _modListModeDropdown.DropDownStyle = ComboBoxStyle.DropDownList;
        _modListModeDropdown.Items.AddRange(new object[] {
            L10n.Strings[13], L10n.Strings[14]
        });
        _modListModeDropdown.Margin = new Padding(4);
        _modListModeDropdown.SelectedIndex = 0;
        _modListModeDropdown.Size = new Size(100, 25);
        _modListModeDropdown.SelectedIndexChanged +=
            _modListModeDropdown_SelectedIndexChanged;

        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(width, (int) (width * 0.618));
        Controls.Add(_mainSplit);
        Controls.Add(_mainToolbar);
        Text = L10n.Strings[15];
        Experience.MakeDialogBody(this);

        _mainSplit.Panel1.ResumeLayout(false);
        _mainSplit.Panel2.ResumeLayout(false);
        _mainSplit.ResumeLayout(false);
        ((ISupportInitialize) _modImageBox).EndInit();
        _mainToolbar.ResumeLayout(false);
        _mainToolbar.PerformLayout();
        _modPropertiesPanel.ResumeLayout(false);
        _modPropertiesPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    public MainForm(MainFormService app) {
        _app = app;

        // Only uses L10n and a message box, so it can run before any control exists.
        MaybeWarnAboutLocalizations();

        InitializeComponent();

        // Needs the panel built by InitializeComponent, because it reads the panel's display
        // width.
        StretchControls();
        UpdateModInfo();
    }

    /// <summary>
    /// Asks the user which of two mods wins; returns the chosen name, throws on any other choice
    /// value, and falls back to mod1 after a debug failure when the dialog is not confirmed.
    /// </summary>
    public string GetModPriority(string mod1, string mod2) {
        PriorityChoiceForm form = new PriorityChoiceForm(mod1, mod2);

        if (DialogResult.OK == form.ShowDialog()) {
            switch (form.ModChoice) {
                case ModChoice.Mod1:
                    return mod1;
                case ModChoice.Mod2:
                    return mod2;
                default:
                    throw new Nemerle.Core.MatchFailureException();
            }
        } else {
            Debug.Fail("Cancelling out of mod comparison not implemented.");
            return mod1;
        }
    }

    private void _modPropertiesPanel_SizeChanged(object _, EventArgs __) {
        StretchControls();
    }

    private void _installModButton_Click(object _, EventArgs __) {
        GameDetector detector = new GameDetector();
        if (detector.CheckGame()) {
            string path = GetModPath();
            // Null means the user cancelled one of the dialogs, so nothing is installed.
            if (null == path) return;

            try {
                Enabled = false;

                var mod = _app.InstallMod(path);
                // A null result from InstallMod adds no list row.
                if (null != mod) AddMod(mod);
            } finally {
                Enabled = true;
            }
        }
    }

    private void _uninstallModButton_Click(object _, EventArgs __) {
        GameDetector detector = new GameDetector();
        if (detector.CheckGame()) {
            try {
                Enabled = false;

                foreach (ListViewItem item in _modListView.SelectedItems) {
                    ModInfo mod = ((Nemerle.Builtins.Tuple<int, ModInfo>)item.Tag).Field1;

                    // Passes the active flag along with the id, together with removing the row.
                    _app.UninstallMod(mod.id, mod.active);
                    _modListView.Items.Remove(item);
                }
            } finally {
                Enabled = true;
            }
        }
    }

    private void _aboutButton_Click(object _, EventArgs __) {
        var about = new AboutDialog();
        about.ShowDialog();
    }

    /// <summary>
    /// Click fires after Checked has already flipped, so Checked holds the state the user asked
    /// for. The checkbox is only visible while an item is selected, which is what makes
    /// SelectedItems[0] available.
    /// </summary>
    private void _modEnabledCheck_Click(object _, EventArgs __) {
        try {
            Enabled = false;

            GameDetector detector = new GameDetector();
            if (detector.CheckGame()) {
                ListViewItem item = _modListView.SelectedItems[0];
                ModInfo info = ((Nemerle.Builtins.Tuple<int, ModInfo>)item.Tag).Field1;

                if (_modEnabledCheck.Checked) {
                    Debug.Assert(!info.active);

                    // Set copies the returned state into the same ModInfo object held in the
                    // item's Tag, so later reads of the Tag see it.
                    info.Set(_app.EnableMod(info.id));
                    // Sub item 4 is the fifth column, the active flag, matching the header and the
                    // AddMod array.
                    item.SubItems[4].Text = L10n.Strings[16];
                } else {
                    Debug.Assert(info.active == true);

                    info.Set(_app.DisableMod(info.id));
                    item.SubItems[4].Text = L10n.Strings[17];
                }
            }
        } finally {
            Enabled = true;
        }
    }

    private void _modListModeDropdown_SelectedIndexChanged(object _, EventArgs __) {
        switch (_modListModeDropdown.SelectedIndex) {
            // Dropdown positions are compared against ViewModeSelection values; any other index
            // leaves the view unchanged.
            case (int) ViewModeSelection.Icon:
                _modListView.View = View.LargeIcon;
                break;
            case (int) ViewModeSelection.Detailed:
                _modListView.View = View.Details;
                break;
            default:
                break;
        }
    }

    private void _modListView_SelectedIndexChanged(object _, EventArgs __) {
        // Uninstall is only available while a row is selected; with no selection the side panel is
        // hidden.
        bool itemSelected = (_modListView.SelectedItems.Count != 0);
        _uninstallModButton.Enabled = itemSelected;

        if (0 == _modListView.SelectedItems.Count) {
            ClearInfoPanel();
        } else {
            var item = _modListView.SelectedItems[0];

            ModInfo info = ((Nemerle.Builtins.Tuple<int, ModInfo>)item.Tag).Field1;
            SetInfoPanel(info);
        }
    }

    private void MaybeWarnAboutLocalizations() {
        string[] unlocalized = L10n.Unlocalized;
        if (0 == unlocalized.Length) return;

        StringBuilder message = new StringBuilder();
        if (1 == unlocalized.Length) {
            message.Append("The following string needs to be translated:\n");
        } else {
            message.Append(unlocalized.Length);
            message.Append(" strings need to be translated, including the " +
                    "following:\n");
        }

        // Shows at most eight strings: with 1 unlocalized string it takes 1, with 20 it takes
        // min(7, 19) + 1 = 8.
        var displayed = unlocalized.Take(Math.Min(7, unlocalized.Length - 1) + 1);
        foreach (string str in displayed) {
            // Escaping CR and LF keeps each string on its own bullet line.
            string modified = str.Replace("\r", "\\r").Replace("\n", "\\n");
            message.Append("\n• \"");
            message.Append(modified);
            message.Append("\"");
        }

        MessageBox.Show(message.ToString(), "Warning",
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
    }

    /// <summary>
    /// Gives every panel child the panel's display width minus its horizontal margin, e.g. 200 - (3
    /// + 3) = 194; rerun whenever the panel resizes.
    /// </summary>
    private void StretchControls() {
        int width = _modPropertiesPanel.DisplayRectangle.Width;
        int margins = _modPropertiesPanel.Margin.Horizontal;
        int displayWidth = width - margins;

        foreach (Control child in _modPropertiesPanel.Controls) {
            child.Width = displayWidth;
        }
    }

    /// <summary>
    /// Rebuilds the list, then sets each item's selection by whether its Name was among the names
    /// selected before the rebuild. Layout is suspended during the rebuild and resumed in finally.
    /// </summary>
    private void UpdateModInfo() {
        try {
            _modListView.SuspendLayout();

            List<string> selected = new List<string>();
            foreach (ListViewItem item in _modListView.SelectedItems) {
                selected.Add(item.Name);
            }

            _UpdateListView();

            // Set false after the rebuild, so uninstall stays off until a selection change turns
            // it on.
            _uninstallModButton.Enabled = false;
            foreach (ListViewItem item in _modListView.Items) {
                item.Selected = selected.Contains(item.Name);
            }
        } finally {
            _modListView.ResumeLayout();
        }
    }

    /// <summary>
    /// Returns a file or folder path for the install source, or null if any dialog is not
    /// confirmed.
    /// </summary>
    private string GetModPath() {
        InstallationSourceForm selectInstallationSourceForm = 
            new InstallationSourceForm();
        if (DialogResult.OK != 
                selectInstallationSourceForm.ShowDialog(this)) {
            return null;
        }

        string modPath;
        switch (selectInstallationSourceForm.InstallationSource) {
            case InstallationSource.Archive:
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = L10n.Strings[18] + @"(*.zip, *rar)|*.zip;*.rar";
                dialog.Title = L10n.Strings[19];
                dialog.Multiselect = false;
                modPath = (DialogResult.OK != dialog.ShowDialog() ? null :
                        dialog.FileName);
                break;
            case InstallationSource.Directory:
                FolderBrowserDialog folderDialog = new FolderBrowserDialog();
                folderDialog.Description = L10n.Strings[20];
                if (null != _lastInstallSourceDir) {
                    folderDialog.SelectedPath = _lastInstallSourceDir;
                }
                if (DialogResult.OK == folderDialog.ShowDialog()) {
                    // Only a confirmed choice updates the remembered folder.
                    _lastInstallSourceDir = folderDialog.SelectedPath;
                    modPath = folderDialog.SelectedPath;
                } else {
                    modPath = null;
                }
                break;
            default:
                // Reached only for an InstallationSource value with no case here.
                throw new ArgumentOutOfRangeException();
        }

        return modPath;
    }

    private void ClearInfoPanel() {
        // Entries that are not Controls are skipped by the as cast.
        foreach (var child in _modPropertiesPanel.Controls) {
            Control control = child as Control;
            if (null != control) control.Visible = false;
        }
    }

    /// <summary>
    /// Fills and shows the side panel for one mod, hiding the image and description when the mod
    /// has none.
    /// </summary>
    private void SetInfoPanel(ModInfo info) {
        _modTitleLabel.Text = info.meta.Name;
        _modTitleLabel.Visible = true;

        using (Image image = info.meta.Image) {
            if (null != image) {
                if (null != _modImageBox.Image) _modImageBox.Image.Dispose();
                // The source image is disposed at the end of the using block, so a Bitmap copy is
                // kept; the previous copy is disposed first.
                _modImageBox.Image = new Bitmap(image);
                _modImageBox.ClientSize = new Size(_modImageBox.ClientSize.Width,
                        image.Size.Height);
                _modImageBox.Visible = true;
            } else {
                _modImageBox.Visible = false;
            }
        }

        if (0 < info.meta.Description.Length) {
            _modDescriptionBox.Text = info.meta.Description;
            _modDescriptionBox.Visible = true;
        } else {
            _modDescriptionBox.Visible = false;
        }

        // Setting Checked in code does not raise Click, so showing a mod does not enable or
        // disable it.
        _modEnabledCheck.Checked = info.active;
        _modEnabledCheck.Visible = true;
    }

    /// <summary>
    /// Appends one row; the sub item order must match the header's column order.
    /// </summary>
    private void AddMod(ModInfo info) {
        var imageList = _modListViewImages.Images;
        var modsList = _modListView.Items;
        string[] subItems = new string[] {
            info.meta.Name, info.meta.Version, info.meta.Author,
            info.meta.Description,
            (!info.active ? L10n.Strings[17] : L10n.Strings[16])
        };

        using (Image modImage = info.meta.Image) {
            ListViewItem item;
            if (null == modImage) {
                // Image index 0 is the default icon that _UpdateListView puts first in the image
                // list.
                item = new ListViewItem(subItems, 0);
            } else {
                imageList.Add(new Bitmap(modImage));
                // The new bitmap was just appended, so its index is Count - 1.
                item = new ListViewItem(subItems, (imageList.Count - 1));
            }
            item.Selected = true;
            // Position is the row count before this add, e.g. 0 for the first row.
            item.Tag = new Nemerle.Builtins.Tuple<int, ModInfo>(modsList.Count, info);
            modsList.Add(item);
        }
    }

    public class ModInfo {
        public ModInfo(string id, bool active, ModMetadata meta) {
            this.meta = meta;
            this.active = active;
            this.id = id;
        }

        /// <summary>
        /// Copies fields in place rather than replacing the object, so every reference held by list
        /// rows sees the new state.
        /// </summary>
        public void Set(ModInfo info) {
            this.id = info.id;
            this.active = info.active;
            this.meta = info.meta;
        }

        public string id;
        public bool active;
        public ModMetadata meta;
    }

    /// <summary>
    /// Clears rows and disposes every old image before reloading. The default icon from the
    /// embedded "default icon.png" resource must be added first so it lands at index 0, which
    /// AddMod relies on.
    /// </summary>
    private void _UpdateListView() {
        var modsList = _modListView.Items;
        var imageList = _modListViewImages.Images;

        modsList.Clear();
        foreach (Image img in imageList) img.Dispose();
        imageList.Clear();
        imageList.Add(Image.FromStream(Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("default icon.png"), true));

        foreach (var info in _app.GetModInfo()) AddMod(info);
    }

    /// <summary>
    /// Pairs a column title with its key function wrapped in ModFunction.
    /// </summary>
    private static Nemerle.Builtins.Tuple<string, Nemerle.Builtins.Function<Nemerle.Builtins.Tuple<int, ModInfo>, IComparable>>
            Column(string title, Func<int, ModInfo, IComparable> key) {
        return new Nemerle.Builtins.Tuple<string, Nemerle.Builtins.Function<Nemerle.Builtins.Tuple<int, ModInfo>, IComparable>>(
                title, new ModFunction<IComparable>(key));
    }

    /// <summary>
    /// Adapts a Func delegate to the Nemerle function type by forwarding apply to the stored
    /// delegate.
    /// </summary>
    private sealed class ModFunction<TResult> : Nemerle.Builtins.Function<int, ModInfo, TResult> {
        public ModFunction(Func<int, ModInfo, TResult> body) {
            _body = body;
        }

        public override TResult apply(int index, ModInfo info) {
            return _body(index, info);
        }

        private readonly Func<int, ModInfo, TResult> _body;
    }
}

}
