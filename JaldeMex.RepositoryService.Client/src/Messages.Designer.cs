namespace JaldeMex.RepositoryService.Client {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen vorzunehmen, bearbeiten Sie die .ResX-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JaldeMex.RepositoryService.Client.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen mithilfe dieser stark typisierten Ressourcenklasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Aufruf hat den ExitCode zurückgegeben ähnelt.
        /// </summary>
        public static string ExternalCallHasExited {
            get {
                return ResourceManager.GetString("ExternalCallHasExited", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CoDeSys wird initialisiert ähnelt.
        /// </summary>
        public static string InitializeCoDeSys {
            get {
                return ResourceManager.GetString("InitializeCoDeSys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stellen Sie sicher, keine andere Instanz des Repositorydienstes wird ähnelt.
        ///  ausgeführt.
        /// </summary>
        public static string InitializeMakeSureNoOtherServiceInstanceIsRunning {
            get {
                return ResourceManager.GetString("InitializeMakeSureNoOtherServiceInstanceIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Initialisierung ähnelt.
        /// </summary>
        public static string InitializeService {
            get {
                return ResourceManager.GetString("InitializeService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ------- Program.Main verwendet Repositoryservice. ähnelt. ---------------.
        /// </summary>
        public static string Program_Main_Using_Repository_Service_______________ {
            get {
                return ResourceManager.GetString("Program_Main_Using_Repository_Service_______________", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CoDeSys wird heruntergefahren ähnelt.
        /// </summary>
        public static string ShutdownCoDeSys {
            get {
                return ResourceManager.GetString("ShutdownCoDeSys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dienst wird heruntergefahren ähnelt.
        /// </summary>
        public static string ShutdownService {
            get {
                return ResourceManager.GetString("ShutdownService", resourceCulture);
            }
        }
    }
}
