/*
 * Describes a menu and toolbar extension as an XML document, reads and writes it, and adds one
 * package command to it on each install. CommandItemHandler.Install derives a file path for each
 * package. PerformInstallation then loads that file if it exists, or starts an empty document,
 * builds a CommandMenu or ToolbarItem from the package item, and calls Save only when no entry
 * with the same command Guid is listed yet. Save adds the PopupMenu and Toolbar entries that the
 * command paths and toolbar names imply before serializing, so parents are written along with
 * their commands. Uninstall deletes the whole per-package file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    /// <summary>
    /// Root of the add-on XML. Instances come either from the parameterless constructor, with all
    /// four lists empty, or from Load.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("AddOn")]
    public class MenuConfigurationAddOn
    {
        /// <summary>Position in context menu.</summary>
        public enum Position
        {
            first,

            last,

            beforeItem,

            afterItem,

            /// <summary>
            /// undefined is the value the constructors set and means no position; the matching
            /// positionSpecified property then keeps the attribute out of the XML.
            /// </summary>
            undefined
        }

        /// <summary>
        /// Separators placed with a popup or command entry; undefined likewise keeps the attribute
        /// from being written.
        /// </summary>
        public enum Separator
        {
            before,

            after,

            both,

            undefined
        }

        /// <summary>
        /// A toolbar, or through PopupMenu a popup menu; equality and hashing use defaultName
        /// alone.
        /// </summary>
        [System.SerializableAttribute()]
        public class Toolbar
        {
            /// <summary>
            /// Backing value of relatedItem, stored with any surrounding braces removed.
            /// </summary>
            private string m_relatedItem;
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string defaultName { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute()]
            public Position position { get; set; }

            /// <summary>
            /// Follows the XmlSerializer convention for optional attributes: when this returns
            /// false, the position attribute is not written.
            /// </summary>
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool positionSpecified
            {
                get { return position != Position.undefined; }
            }

            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string relatedItem
            {
                get { return m_relatedItem; }
                // Null or empty input is ignored and the previous value stays; otherwise braces at
                // either end are stripped, so "{abc}" is stored and written back as "abc".
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        m_relatedItem = value.Trim('{', '}');
                    }
                }
            }
 
            public Toolbar()
            {
                position = Position.undefined;
            }

            /// <summary>
            /// Two toolbars are equal when their defaultName matches, whatever their position or
            /// related item; the List.Contains calls in Save rely on this to skip duplicates.
            /// </summary>
            public override bool Equals(object obj)
            {
                var toolbar = obj as Toolbar;
                return toolbar != null &&
                       defaultName == toolbar.defaultName;
            }

            public override int GetHashCode()
            {
                return defaultName.GetHashCode();
            }
        }

        /// <summary>
        /// A popup menu, addressed by its name plus the chain of popup names above it.
        /// </summary>
        public class PopupMenu : Toolbar
        {
            /// <summary>
            /// Names of the parent popups from the top level down, empty for a top-level popup;
            /// this is the in-memory form of the parentMenu attribute.
            /// </summary>
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public List<string> ParentMenuParts { get; set; }
            
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string parentMenu
            {
                // Joins the parts with ';', so ["File", "Export"] gives "File;Export"; an empty
                // path gives null, so a top-level popup gets no parentMenu attribute.
                get
                {
                    return ParentMenuParts.Count > 0 ? string.Join(";", ParentMenuParts) : null;
                }
                // Appends the split parts to the existing list instead of replacing it, and
                // ignores null; on a newly constructed object the list starts empty.
                set
                {
                    if (value != null)
                    {
                        ParentMenuParts.AddRange(value.Split(';'));
                    }
                }
            }

            [System.Xml.Serialization.XmlAttributeAttribute()]
            public Separator separators { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool separatorsSpecified
            {
                get { return separators != Separator.undefined; }
            }

            public PopupMenu()
            {
                ParentMenuParts = new List<string>();
                separators = Separator.undefined;
            }

            /// <summary>
            /// Equal only when the name and the whole parent path match, so a popup "Export" under
            /// "File" and one under "Edit" stay separate entries.
            /// </summary>
            public override bool Equals(object obj)
            {
                var popupMenu = obj as PopupMenu;
                return popupMenu != null &&
                       base.Equals(obj) &&
                       parentMenu == popupMenu.parentMenu;
            }

            /// <summary>
            /// Hashes name and parent path as one string: "Export" under "File" gives
            /// "Export_File", and a top-level "File" gives "File_" because the null parent path
            /// joins as empty.
            /// </summary>
            public override int GetHashCode()
            {
                return string.Join("_", new []{defaultName, parentMenu}).GetHashCode();
            }
        }

        /// <summary>
        /// A command placed in a menu or on a toolbar; equality and hashing use commandGuid alone.
        /// </summary>
        [System.SerializableAttribute()]
        public class CommandItem
        {
            private string m_relatedItem;
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public Guid commandGuid { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute()]
            public Position position { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool positionSpecified
            {
                get { return position != Position.undefined; }
            }

            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string relatedItem
            {
                get { return m_relatedItem; }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        m_relatedItem = value.Trim('{', '}');
                    }
                }
            }
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public Separator separators { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool separatorsSpecified
            {
                get { return separators != Separator.undefined; }
            }

            public CommandItem()
            {
                position = Position.undefined;
                separators = Separator.undefined;
            }

            /// <summary>
            /// Only the Guid is compared, so the same command with a different parent or position
            /// counts as a duplicate; the subclasses inherit this, and PerformInstallation's
            /// Contains checks depend on it.
            /// </summary>
            public override bool Equals(object obj)
            {
                var command = obj as CommandItem;
                return command != null &&
                       commandGuid == command.commandGuid;
            }

            public override int GetHashCode()
            {
                return commandGuid.GetHashCode();
            }
        }

        /// <summary>
        /// A command inside a popup menu, whose path names the popups that lead to it.
        /// </summary>
        public class CommandMenu : CommandItem
        {
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public List<string> ParentMenuParts { get; set; }
            
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string parentMenu
            {
                // Joined with ';' like PopupMenu, but an empty path gives an empty string rather
                // than null.
                get
                {
                    return string.Join(";", ParentMenuParts);
                }
                set
                {
                    if (value != null)
                    {
                        ParentMenuParts.AddRange(value.Split(';'));
                    }
                }
            }

            public CommandMenu()
                : base()
            {
                ParentMenuParts = new List<string>();
            }
        }

        /// <summary>
        /// A command on a toolbar named by parentToolbar; Save adds a Toolbar entry of that name if
        /// none exists.
        /// </summary>
        public class ToolbarItem : CommandItem
        {
            [System.Xml.Serialization.XmlAttributeAttribute()]
            public string parentToolbar { get; set; }
        }

        /// <summary>
        /// Each list is written as repeated elements with the given name directly under AddOn, with
        /// no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PopupMenu")]
        public List<PopupMenu> PopupMenus { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("CommandMenu")]
        public List<CommandMenu> CommandMenus { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("Toolbar")]
        public List<Toolbar> Toolbars { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("ToolbarItem")]
        public List<ToolbarItem> ToolbarItems { get; set; }

        /// <summary>
        /// Built once for the type and shared by Save and Load, because constructing an
        /// XmlSerializer is costly.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer m_xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(MenuConfigurationAddOn));
        private static System.Xml.Serialization.XmlSerializer XmlSerializer
        {
            get { return m_xmlSerializer; }
        }
        /// <summary>
        ///     Constructor.
        /// </summary>
        public MenuConfigurationAddOn()
        {
            PopupMenus = new List<PopupMenu>();
            CommandMenus = new List<CommandMenu>();
            Toolbars = new List<Toolbar>();
            ToolbarItems = new List<ToolbarItem>();
        }

        /// <summary>
        /// Completes the document before writing it. For every command menu path, each prefix
        /// becomes a PopupMenu whose parent path is the names before it, unless an equal popup is
        /// already listed. For example, a command under ["File", "Export"] adds popup "File" with
        /// no parents and popup "Export" with parent "File". The lists are changed in place, so a
        /// second Save adds nothing new.
        /// </summary>
        public void Save(string fileName)
        {
            foreach (MenuConfigurationAddOn.CommandMenu cmd in CommandMenus)
            {
                // Grows while the path is walked and holds the names above the current part.
                var parts = new List<string>();
                foreach (var part in cmd.ParentMenuParts)
                {
                    // parts.ToList() copies the list, so later additions to parts do not change
                    // popups that were already created.
                    var popup = new MenuConfigurationAddOn.PopupMenu()
                    {
                        defaultName = part,
                        ParentMenuParts = parts.ToList()
                    };
                    if (!PopupMenus.Contains(popup))
                    {
                        PopupMenus.Add(popup);
                    }
                    parts.Add(part);
                }
            }
            // Sorts by path depth so parents are written before their children; OrderBy is stable,
            // so popups at the same depth keep their order.
            PopupMenus = PopupMenus.OrderBy(pm => pm.ParentMenuParts.Count).ToList();

            // Every toolbar item likewise gets a Toolbar entry for its parentToolbar name, unless
            // one is already listed.
            foreach (MenuConfigurationAddOn.ToolbarItem ti in ToolbarItems)
            {
                var toolbar = new MenuConfigurationAddOn.Toolbar()
                {
                    defaultName = ti.parentToolbar,
                };
                if (!Toolbars.Contains(toolbar))
                {
                    Toolbars.Add(toolbar);
                }
            }
            System.Xml.XmlTextWriter xtw = null;
            try
            {
                // Utf8 without BOM
                xtw = new System.Xml.XmlTextWriter(fileName, new System.Text.UTF8Encoding(false));
                // The output is indented UTF-8 without a byte order mark; the finally block closes
                // the file even when serialization throws.
                xtw.Formatting = System.Xml.Formatting.Indented;
                XmlSerializer.Serialize(xtw, this);
            }
            finally
            {
                if (xtw != null)
                {
                    xtw.Close();
                }
            }
        }

        /// <summary>Reads the section from the xml file.</summary>
        /// <param name="fileName">Name of the file to read.</param>
        public static MenuConfigurationAddOn Load(string fileName)
        {
            // Reads a file in the format Save writes; XmlSerializer throws
            // InvalidOperationException for XML it cannot map, and PerformInstallation catches
            // that exception.
            System.Xml.XmlTextReader xtr = null;
            try
            {
                xtr = new System.Xml.XmlTextReader(fileName);
                // With no resolver, external references in the file, such as DTDs, are not
                // fetched.
                xtr.XmlResolver = null;
                return (MenuConfigurationAddOn)XmlSerializer.Deserialize(xtr);
            }
            finally
            {
                if (xtr != null)
                {
                    xtr.Close();
                }
            }
        }
    }
  
    /// <summary>
    ///     Helper class
    /// </summary>
    internal class CommandItemHandler : IPackageItemHandler
    {
        /// <summary>
        /// The package item to install; PerformInstallation acts only on the AddMenuCommand and
        /// AddToolbarCommand kinds and returns Ok for any other kind.
        /// </summary>
        internal readonly PackageComponentItemsCommand commandItem;
        private readonly TargetConfiguration targetConfiguration;
        private readonly IFileSystemManager _fileSystemManager;

        /// <summary>
        /// commandItem and targetConfiguration must not be null; fileSystemManager is stored
        /// without a check and is used by Uninstall and PerformInstallation.
        /// </summary>
        public CommandItemHandler(PackageComponentItemsCommand commandItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager)
        {
            if (commandItem == null) throw new ArgumentNullException("commandItem", "commandItem is null.");
            if (targetConfiguration == null) throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            this.commandItem = commandItem;
            this.targetConfiguration = targetConfiguration;
            _fileSystemManager = fileSystemManager;
        }


        /// <summary>
        /// One add-on file per package name and version under the settings path; for example,
        /// package "Tools" at version "2.1" maps to AddOn_Tools_2.1.xml. Every command item of that
        /// package shares this file.
        /// </summary>
        internal string getFileName(Package package)
        {
            return Path.Combine(targetConfiguration.GetLogicBuilderSettingsPath(), string.Format("AddOn_{0}_{1}.xml",package.General.NameNeutral, package.General.Version));
        }
        
        /// <summary>Creates an extension to the menu configuration</summary>
        /// <param name="tempDirPath">Path to the temporary directory.</param>
        /// <param name="package">Extended packag information.</param>
        /// <returns>Remoting result.</returns>
        public RemotingResult Install(string tempDirPath, Package package)
        {
            // tempDirPath is not used here; everything comes from the package manifest.
            string fileName = getFileName(package);
            return PerformInstallation(fileName, package);
        }

        /// <summary>Removes an extension to the menu configuration</summary>
        /// <param name="package">Extended package information.</param>
        /// <returns>Remoting result.</returns>
        public RemotingResult Uninstall(Package package)
        {
            // Removes the whole add-on file, so all commands the package added go at once; a
            // missing file still yields Ok.
            string addOnFileName = getFileName(package);
            if (_fileSystemManager.FileExists(addOnFileName)) {
                _fileSystemManager.FileDelete(addOnFileName);
            }

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }

        /// <summary>
        /// Adds one entry to the add-on at fileName and saves only when that entry is new.
        /// </summary>
        internal RemotingResult PerformInstallation(string fileName, Package package)
        {
            MenuConfigurationAddOn addOn = null;
            // A missing file starts a new document. A file that fails to deserialize is also
            // replaced by a new one, so its earlier entries are dropped on the next save. Other
            // exceptions, such as I/O errors, propagate.
            if (_fileSystemManager.FileExists(fileName))
            {
                try
                {
                    addOn = MenuConfigurationAddOn.Load(fileName);
                }
                catch (InvalidOperationException)
                {
                    // Ignore errors at loading, just create a new one
                }
            }
            
            // When we do not have an existing file or the existing file is defective, we create a new one
            if (addOn == null)
            {
                addOn = new MenuConfigurationAddOn();
            }

            // Maps the manifest placement to the add-on enum; a where value missing from this map
            // makes the lookup throw KeyNotFoundException.
            var wherePositions = new Dictionary<where, MenuConfigurationAddOn.Position>
                {
                    {where.First, MenuConfigurationAddOn.Position.first},
                    {where.Last, MenuConfigurationAddOn.Position.last},
                    {where.Before, MenuConfigurationAddOn.Position.beforeItem},
                    {where.After, MenuConfigurationAddOn.Position.afterItem}
                };

            #region AddMenuCommand
            // Guid.Parse throws FormatException when Command is not a Guid; BeginGroup2 adds a
            // separator before the command, otherwise no separator attribute is written.
            if (commandItem is PackageComponentItemsAddMenuCommand)
            {
                var addMenuCommandItem = (PackageComponentItemsAddMenuCommand)commandItem;
                var commandMenu = new MenuConfigurationAddOn.CommandMenu()
                {
                    commandGuid = Guid.Parse(addMenuCommandItem.Command),
                    relatedItem = addMenuCommandItem.InsertionPosition.Command,
                    separators = (addMenuCommandItem.BeginGroup2 ? MenuConfigurationAddOn.Separator.before : MenuConfigurationAddOn.Separator.undefined),
                    position = wherePositions[addMenuCommandItem.InsertionPosition.Where],
                };
                if (addMenuCommandItem.InsertionPath != null)
                {
                    // The flat path is resolved and split on "::" with empty segments dropped, so
                    // "File::Export" becomes ["File", "Export"]; Save later adds the popups it
                    // implies.
                    commandMenu.ParentMenuParts = package.ResolveStringReference(addMenuCommandItem.InsertionPath).Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    var parents = new List<string>();
                    // The structured path builds each popup here, with the manifest's position and
                    // related item, so Save later finds equal popups already listed and does not
                    // add bare ones; parents collects the names above the current popup.
                    foreach (var pop in addMenuCommandItem.InsertionPath2)
                    {
                        var name = package.ResolveStringReference(pop.Name);
                        // The related item is the command when one is given, otherwise the
                        // resolved popup name.
                        var popUp = new MenuConfigurationAddOn.PopupMenu()
                        {
                            defaultName = name,
                            ParentMenuParts = parents.ToList(),
                            position = wherePositions[pop.InsertionPosition.Where],
                            relatedItem = pop.InsertionPosition.Command ?? package.ResolveStringReference(pop.InsertionPosition.PopupName),
                        };
                        if (!addOn.PopupMenus.Contains(popUp))
                        {
                            addOn.PopupMenus.Add(popUp);
                        }
                        parents.Add(name);
                    }
                    commandMenu.ParentMenuParts = parents;
                }

                // When a command with the same Guid is already listed, the file is left unchanged,
                // even if the placement differs.
                if (!addOn.CommandMenus.Contains(commandMenu))
                {
                    addOn.CommandMenus.Add(commandMenu);
                    addOn.Save(fileName);
                }
            }
            #endregion
            #region AddToolbarCommand
            else if (commandItem is PackageComponentItemsAddToolbarCommand)
            {
                var addToolbarCommandItem = (PackageComponentItemsAddToolbarCommand)commandItem;
                // The toolbar name is resolved from InsertionPath; toolbar items get no separator
                // setting.
                var toolbarItem = new MenuConfigurationAddOn.ToolbarItem()
                {
                    commandGuid = Guid.Parse(addToolbarCommandItem.Command),
                    parentToolbar = package.ResolveStringReference(addToolbarCommandItem.InsertionPath),
                    position = wherePositions[addToolbarCommandItem.InsertionPosition.Where],
                    relatedItem = addToolbarCommandItem.InsertionPosition.Command,
                };

                // The same duplicate rule by Guid applies, and Save adds a Toolbar entry for
                // parentToolbar when one is missing.
                if (!addOn.ToolbarItems.Contains(toolbarItem))
                {
                    addOn.ToolbarItems.Add(toolbarItem);
                    addOn.Save(fileName);
                }
            }
            #endregion

            // Ok is returned whenever nothing has thrown, including when the entry was a
            // duplicate.
            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }
    } // CommandItemHandler

} // JaldeMex.RepositoryService.Client.PackageItemHandlers
