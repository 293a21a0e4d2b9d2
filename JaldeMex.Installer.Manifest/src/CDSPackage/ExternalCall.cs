namespace JaldeMex.Installer.Manifest.CDSPackage {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ExternalCall {
        
        private string fileNameField;
        
        private string argumentsField;
        
        private string createNoWindowField;
        
        private ExternalCallEnvironmentVariable[] environmentVariableField;
        
        private ExternalCallExit[] exitField;

        public bool CreateNoWindow2 {
            get { return bool.Parse(this.CreateNoWindow.ToLower()); }
        }

        public ExternalCall()
        {
            this.createNoWindowField = "true";
        }
        
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        public string Arguments {
            get {
                return this.argumentsField;
            }
            set {
                this.argumentsField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("true")]
        public string CreateNoWindow {
            get {
                return this.createNoWindowField;
            }
            set {
                this.createNoWindowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EnvironmentVariable")]
        public ExternalCallEnvironmentVariable[] EnvironmentVariable {
            get {
                return this.environmentVariableField;
            }
            set {
                this.environmentVariableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Exit")]
        public ExternalCallExit[] Exit {
            get {
                return this.exitField;
            }
            set {
                this.exitField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ExternalCallExit {
        
        private string codeField;
        
        private string isErrorField;
        
        private string messageField;

        public bool IsError2
        {
            get
            {
                return bool.Parse(this.IsError.ToLower());
            }
        }

        public ExternalCallExit()
        {
            this.isErrorField = "true";
        }

        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("true")]
        public string IsError {
            get {
                return this.isErrorField;
            }
            set {
                this.isErrorField = value;
            }
        }
        
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
}
