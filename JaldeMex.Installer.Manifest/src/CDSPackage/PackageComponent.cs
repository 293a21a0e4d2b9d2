namespace JaldeMex.Installer.Manifest.CDSPackage {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PackageComponent {
        private PackageComponentGeneral generalField;

        private object childComponentsField;

        private object requiredComponentsField;

        private PackageComponentDependencies dependenciesField;

        private PackageComponentItems itemsField;

        private object profileSelectionListField;

        private object postInstallActionsField;

        public PackageComponentGeneral General {
            get {
                return this.generalField;
            }
            set {
                this.generalField = value;
            }
        }

        public object ChildComponents {
            get {
                return this.childComponentsField;
            }
            set {
                this.childComponentsField = value;
            }
        }

        public object RequiredComponents {
            get {
                return this.requiredComponentsField;
            }
            set {
                this.requiredComponentsField = value;
            }
        }

        public PackageComponentDependencies Dependencies {
            get {
                return this.dependenciesField;
            }
            set {
                this.dependenciesField = value;
            }
        }

        public PackageComponentItems Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        public object ProfileSelectionList {
            get {
                return this.profileSelectionListField;
            }
            set {
                this.profileSelectionListField = value;
            }
        }

        public object PostInstallActions {
            get {
                return this.postInstallActionsField;
            }
            set {
                this.postInstallActionsField = value;
            }
        }
    }
}
