/*
 * Shows a telephony dial button that can launch one of several line plugins and raises OnClick
 * with the chosen plugin. Plugins come in through AddPlugin or the DefaultPlugin setter. Either
 * path calls RebuildList, sets ForceDraw and reassigns DisplayStyle to itself, which re-lays out
 * the control. RebuildList fills the combo box and the shortcut panels from every plugin except
 * the default. DisplayStyle then sizes the control: the wide caption tile shows the shortcut
 * panels in a strip, and the narrow icon tile uses the combo box. The hover handlers swap the tile
 * backgrounds between the stored normal image and the selection overlay.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using ALVORIA.KDTeleWrapper.Interfaces;

namespace ALVORIA.KDTeleWrapper.Controls
{
    public partial class ucDialButton : UserControl
    {
        #region Override events
        /// <summary>
        /// Handlers receive the plugin to dial: the default plugin, which is null until
        /// DefaultPlugin is set, or the plugin behind a shortcut panel or a combo item.
        /// </summary>
        public delegate void ClickEventHandler(ILinePlugin usedInterface);
        public event ClickEventHandler OnClick;
        #endregion

        #region Instance Declarations

        /// <summary>
        /// The caption style is the wide tile with the label and the plugin shortcut strip; the
        /// icon style is the narrow tile, plus a dropdown when more than one plugin is available.
        /// </summary>
        public enum eVisualStyle : int
        { 
            crmButtonStyle = 0, 
            iconButtonStyle = 1
        }

        /// <summary>
        /// Widths in pixels: the narrow icon tile, the icon area inside the wide tile, the wide
        /// tile itself and the extra room given to the dropdown.
        /// </summary>
        private const int iconWidth = 26;
        private const int iconWidthExpanded = 32;
        private const int crmWidth = 86;
        private const int dropdownWidth = 17;

        private eVisualStyle displayStyle = eVisualStyle.crmButtonStyle;
        private List<ILinePlugin> availablePlugins = new List<ILinePlugin>();

        /// <summary>
        /// Taken from the designer's background in the constructor; hover handlers and the caption
        /// style restore it after the overlay was shown.
        /// </summary>
        Image bkGrndImage = null;
        Image selectionOverlay = null;

        /// <summary>
        /// Set before a redraw so that the DisplayStyle setter runs even when the style is
        /// unchanged; reading ForceDraw clears it.
        /// </summary>
        private bool forceDraw = false;
        private bool dropDownActive = false;
        private bool debugMode = false;

        private ILinePlugin defaultPlugin = null;
        /// <summary>
        /// One 22-pixel shortcut panel per non-default plugin, rebuilt by RebuildList and placed
        /// into pnlRegisteredPlugins by the caption style.
        /// </summary>
        private List<Panel> additionalPanels = new List<Panel>();
        #endregion

        #region Properties & Construction
        public ucDialButton()
        {
            InitializeComponent();

            bkGrndImage = pnlButtonBackground.BackgroundImage;
            // Loads the hover highlight from an embedded resource of this assembly.
            Stream skinStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("KDTeleWrapper.Controls.selectedBG.png");
            selectionOverlay = Image.FromStream(skinStream);
        }

        public List<ILinePlugin> AvailablePlugins
        {
            get 
            {
                try
                {
                    // Recreates the list if the setter was given null, so callers can always
                    // enumerate or add.
                    if (availablePlugins == null) availablePlugins = new List<ILinePlugin>();
                }
                catch { }

                return availablePlugins;
            }

            set 
            {
                // Replacing the list does not call RebuildList, so the combo and shortcut panels
                // show the new plugins only after the next AddPlugin or DefaultPlugin change.
                availablePlugins = value;
            }
        }
        
        //Our default plugin
        public ILinePlugin DefaultPlugin
        {
            get
            {
                return defaultPlugin;
            }

            set
            {
                //Don't need to do much if we are not changing anything, huh?
                if (defaultPlugin == value) return;

                //Set the value and rebuilt our controls
                defaultPlugin = value;

                //The icon is supposed to be 16x16, so if we get
                //something other than that we will redraw it.
                Image newIcon = null;
                // Only the width is checked: an image 16 pixels wide is used as it is whatever its
                // height, and any other size is scaled to 16x16.
                if (defaultPlugin.Image.Width != 16)
                    newIcon = defaultPlugin.Image.GetThumbnailImage(16, 16, new Image.GetThumbnailImageAbort(FailedResize), IntPtr.Zero);
                else
                    newIcon = defaultPlugin.Image;

                pnlIcon.BackgroundImage = newIcon;

                //Control ordering is important,
                //Rebuild the list of available plugins
                //Flag the display to be drawn
                //Now redraw
                RebuildList();
                // Reassigning the current style with ForceDraw set makes the DisplayStyle setter
                // redo the layout, so the new default icon and shortcut strip take effect.
                ForceDraw = true;
                DisplayStyle = DisplayStyle;
            }
        }

        /// <summary>
        /// Returns whether we are being forced to draw
        /// and clears the flag after it has been returned
        /// </summary>
        public bool ForceDraw
        {
            get
            {
                // Read once and reset, so a single ForceDraw = true forces exactly one redraw by
                // the next reader.
                bool returnValue = forceDraw;
                forceDraw = false;

                return returnValue;
            }

            set
            {
                forceDraw = value;
            }
        }

        /// <summary>
        /// Abort callback needed by GetThumbnailImage; returning false never cancels the resize.
        /// </summary>
        private bool FailedResize()
        {
            return false;
        }

        /// <summary>
        /// Visual style of the button
        /// </summary>
        public eVisualStyle DisplayStyle
        {
            get
            {
                return displayStyle;
            }

            set
            {
                try
                {
                    // When the style differs, the && short-circuits and ForceDraw is not read, so
                    // its flag stays set for the next reader.
                    if (displayStyle == value && !ForceDraw)
                        return;

                    displayStyle = value;

                    this.SuspendLayout();
                    if (displayStyle == eVisualStyle.iconButtonStyle)
                    {
                        pnlButtonBackground.BackgroundImage = null;
                        pnlRegisteredPlugins.Width = 0;
                        pnlRegisteredPlugins.Visible = false;
                        lblCaption.Visible = false;
                        pnlDisplayIcon.Width = iconWidth;
                        pnlButtonBackground.Width = iconWidth;
                        cboDialer.Visible = true;

                        // The count includes the default plugin, so the dropdown appears only when
                        // there is at least one other plugin to pick; e.g. three plugins give a
                        // width of 26 + 17 = 43, one plugin gives 26.
                        DropDownActive = AvailablePlugins.Count > 1;

                        if (DropDownActive)
                            this.Width = iconWidth + dropdownWidth;
                        else
                            this.Width = iconWidth;

                        cboDialer.FlatStyle = FlatStyle.Popup;
                    }
                    else if (displayStyle == eVisualStyle.crmButtonStyle)
                    {
                        DropDownActive = false;
                        pnlButtonBackground.BackgroundImage = bkGrndImage;
                        pnlRegisteredPlugins.Visible = true;
                        lblCaption.Visible = true;
                        pnlDisplayIcon.Width = iconWidthExpanded;
                        pnlButtonBackground.Width = crmWidth;
                        this.Width = crmWidth;
                        cboDialer.Visible = false;

                        // Removes the shortcut panels from the previous pass before re-adding
                        // them; RebuildList disposes them, not this step.
                        pnlRegisteredPlugins.Controls.Clear();
                        pnlRegisteredPlugins.Width = 0;
                        pnlRegisteredPlugins.BackgroundImage = pnlButtonBackground.BackgroundImage;
                        pnlRegisteredPlugins.BackgroundImageLayout = pnlButtonBackground.BackgroundImageLayout;

                        // Without a default plugin no strip is built and the control stays 86
                        // pixels wide.
                        if (defaultPlugin != null)
                        {
                            // One-pixel separator in the control's blue between the main tile and
                            // the shortcuts.
                            Panel spacer = new Panel();
                            spacer.Dock = DockStyle.Left;
                            spacer.BackColor = Color.FromArgb(64, 119, 188);
                            spacer.Width = 1;
                            spacer.Visible = true;

                            pnlRegisteredPlugins.Controls.Add(spacer);
                            pnlRegisteredPlugins.Width += 1;

                            foreach (Panel p in additionalPanels)
                            {
                                // Both the strip and the control grow by each panel; e.g. two
                                // shortcuts give a strip of 1 + 22 + 22 = 45 and a control of 86 +
                                // 22 + 22 + 1 = 131.
                                pnlRegisteredPlugins.Width += p.Width;
                                this.Width += p.Width;

                                pnlRegisteredPlugins.Controls.Add(p);
                                p.Visible = true;
                                p.BackColor = Color.Transparent;
                            }

                            this.Width += 1;
                        }
                        cboDialer.FlatStyle = FlatStyle.Popup;
                    }

                    this.ResumeLayout(true);
                    this.Refresh();
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets/returns UI label
        /// </summary>
        public string Label 
        {
            get 
            { 
                return lblCaption.Text; 
            }

            set 
            {
                lblCaption.Text = value; 
            }
        }

        /// <summary>
        /// Adds a plugin to the available dial options
        /// and then rebuilds the list and redraws if necessary
        /// </summary>
        /// <param name="item"></param>
        public void AddPlugin(ILinePlugin item)
        {
            //Make sure we don't load the same plugin twice
            bool hasPlugin = false;

            // Duplicates are detected by PluginName alone, so a second plugin with the same name
            // is ignored even if it is a different object.
            foreach (ILinePlugin plugin in AvailablePlugins)
            {
                hasPlugin = plugin.PluginName == item.PluginName;

                if (hasPlugin) break;
            }

            //Check our flag and add it if we don't have it already
            if(!hasPlugin)
            {
                //Verify that the plugin is ready and then add it
                if (item.PluginReady || debugMode)
                {
                    // Each accepted plugin triggers a full rebuild and redraw, in the same order
                    // as the DefaultPlugin setter.
                    AvailablePlugins.Add(item);
                    RebuildList();
                    ForceDraw = true;
                    DisplayStyle = DisplayStyle;
                }
            }
        }
        #endregion

        #region Public Methods

        //Defines whether to show the dropdown
        private bool DropDownActive
        {
            get
            {
                return dropDownActive;
            }
            set
            {
                try
                {
                    // Leaves the layout untouched when the state is unchanged, so repeated
                    // assignments from DisplayStyle and RebuildList cost nothing.
                    if (dropDownActive == value) return;

                    dropDownActive = value;

                    this.SuspendLayout();
                    if (value == true)
                    {
                        // With the dropdown on, the background is docked left at icon width and
                        // the plugin strip is hidden, leaving the rest of the control to the combo
                        // box.
                        pnlButtonBackground.Dock = DockStyle.Left;
                        pnlRegisteredPlugins.Dock = DockStyle.Left;
                        pnlRegisteredPlugins.Visible = false;
                        pnlButtonBackground.Width = iconWidth;

                        cboDialer.Visible = value;
                        cboDialer.FlatStyle = FlatStyle.Popup;
                    }
                    else
                    {
                        cboDialer.Visible = value;

                        cboDialer.FlatStyle = FlatStyle.Popup;
                        // With the dropdown off, the background fills the control again and the
                        // shortcut strip returns to the right edge.
                        pnlButtonBackground.Dock = DockStyle.Fill;
                        pnlRegisteredPlugins.Dock = DockStyle.Right;
                        pnlRegisteredPlugins.Visible = true;
                    }

                    this.ResumeLayout(true);
                    this.Refresh();
                }
                catch { }
            }
        }

        //Rebuild the list of dialable items
        private void RebuildList()
        {
            cboDialer.Items.Clear();
            // Old shortcut panels are disposed before the list is rebuilt; the caption style later
            // re-adds only the panels in the new list.
            foreach (Panel p in additionalPanels) p.Dispose();
            additionalPanels.Clear();

            try
            {
                foreach (ILinePlugin plugin in AvailablePlugins)
                {
                    // The default plugin is matched by name and left out, because the main tile
                    // already dials it.
                    if (defaultPlugin != null && plugin.PluginName == defaultPlugin.PluginName) 
                        continue;

					cboDialer.Items.Add(new cboItem(plugin.PluginActionName, plugin));

					//Create our own object
					Panel panel = new Panel();
					// Each shortcut reuses the current tile background, stretched, so it looks
					// like part of the button.
					panel.BackgroundImage = pnlButtonBackground.BackgroundImage;
					panel.BackgroundImageLayout = ImageLayout.Stretch;
					panel.Dock = DockStyle.Left;
					panel.Width = 22;
					panel.BackColor = Color.Transparent;

					Panel iconPanel = new Panel();
					iconPanel.Dock = DockStyle.Fill;
					panel.Controls.Add(iconPanel);
					iconPanel.BackColor = Color.Transparent;

					Image icon = null;
					// Same 16-pixel width rule as the default icon: only images of another width
					// are scaled to 16x16.
					if (plugin.Image.Width != 16)
						icon = plugin.Image.GetThumbnailImage(16, 16, new Image.GetThumbnailImageAbort(FailedResize), IntPtr.Zero);
					else
						icon = plugin.Image;

					//We would like to set a centered icon instead of a stretched one
					iconPanel.BackgroundImageLayout = ImageLayout.Center;
					iconPanel.BackgroundImage = icon;
					iconPanel.Visible = true;

					iconPanel.MouseMove += new MouseEventHandler(ctrlMouseMove);
					iconPanel.MouseLeave += new EventHandler(ctrlMouseLeave);
					// The plugin is stored in Tag so that shortcutPanel_Click can pass it to
					// OnClick.
					iconPanel.Tag = plugin;
					iconPanel.Click += new EventHandler(shortCutPanel_Click);

					additionalPanels.Add(panel);
				}

                //Turn on the dropdown if our display type
                //is configured that way and the number of
                //dialers available is greater than one (since
                //one is our default/initial display
                if (DisplayStyle == eVisualStyle.iconButtonStyle)
                    DropDownActive = AvailablePlugins.Count > 1;
                else
                    DropDownActive = false;
            }
            catch { }
        }

        /// <summary>
        /// Raised by a shortcut icon; the sender is the inner icon panel, whose Tag holds its
        /// plugin.
        /// </summary>
        private void shortCutPanel_Click(object sender, EventArgs e)
        {
            if (OnClick != null)
                OnClick((ILinePlugin)((Panel)sender).Tag);
        }
        #endregion

        /// <summary>
        /// Clicks on the control, the icon and the caption all pass the default plugin.
        /// </summary>
        private void ucDialButton_Click(object sender, EventArgs e)
        {
            if (OnClick != null)
                OnClick(defaultPlugin);
        }

        /// <summary>
        /// Fires for every selection change, including changes made in code, and raises OnClick
        /// with that item's plugin.
        /// </summary>
        private void cboDialer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboDialer.SelectedItem != null && OnClick != null)
                OnClick((ILinePlugin)((cboItem)cboDialer.SelectedItem).DataValue);
        }

        private void pnlIcon_Click(object sender, EventArgs e)
        {
            if (OnClick != null)
                OnClick(defaultPlugin);
        }

        private void lblCaption_Click(object sender, EventArgs e)
        {
            if (OnClick != null)
                OnClick(defaultPlugin);
        }

        /// <summary>
        /// The sender is a shortcut icon panel, so the overlay goes on its parent, the 22-pixel
        /// shortcut tile; the check skips reassigning when it is already shown.
        /// </summary>
        private void ctrlMouseMove(object sender, MouseEventArgs e)
        {
            if (((Panel)sender).Parent.BackgroundImage == selectionOverlay)
                return;
            else
                ((Panel)sender).Parent.BackgroundImage = selectionOverlay;
        }

        /// <summary>
        /// Restores the normal background only if the overlay is still shown on the parent tile.
        /// </summary>
        private void ctrlMouseLeave(object sender, EventArgs e)
        {
            if (((Panel)sender).Parent.BackgroundImage == selectionOverlay)
                ((Panel)sender).Parent.BackgroundImage = bkGrndImage;
        }

        /// <summary>
        /// Hover on the main icon or caption highlights the whole main tile.
        /// </summary>
        private void ctrlTileMouseMove(object sender, MouseEventArgs e)
        {
            if (pnlButtonBackground.BackgroundImage == selectionOverlay)
                return;
            else
                pnlButtonBackground.BackgroundImage = selectionOverlay;
        }

        private void ctrlTileMouseLeave(object sender, EventArgs e)
        {
            if (pnlButtonBackground.BackgroundImage == selectionOverlay)
            {
                // Icon style has no tile background, so leaving clears the image instead of
                // restoring the caption style's background.
                if (DisplayStyle == eVisualStyle.crmButtonStyle)
                    pnlButtonBackground.BackgroundImage = bkGrndImage;
                else
                {
					pnlButtonBackground.BackgroundImage = null;
					pnlButtonBackground.BackColor = Color.Transparent;
                }
            }
        }
    }
}
