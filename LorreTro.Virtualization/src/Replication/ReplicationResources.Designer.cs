namespace LorreTro.Virtualization.Replication {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените свой файл ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ReplicationResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReplicationResources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LorreTro.Virtualization.Replication.ReplicationResources", typeof(ReplicationResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error.
        /// </summary>
        internal static string ReplicationHealthError {
            get {
                return ResourceManager.GetString("ReplicationHealthError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not Applicable.
        /// </summary>
        internal static string ReplicationHealthNotApplicable {
            get {
                return ResourceManager.GetString("ReplicationHealthNotApplicable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ok.
        /// </summary>
        internal static string ReplicationHealthOk {
            get {
                return ResourceManager.GetString("ReplicationHealthOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Warning.
        /// </summary>
        internal static string ReplicationHealthWarning {
            get {
                return ResourceManager.GetString("ReplicationHealthWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failover Complete.
        /// </summary>
        internal static string ReplicationStateFailoverComplete {
            get {
                return ResourceManager.GetString("ReplicationStateFailoverComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Failover Waiting Completion.
        /// </summary>
        internal static string ReplicationStateFailOverWaitingCompletion {
            get {
                return ResourceManager.GetString("ReplicationStateFailOverWaitingCompletion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Replication In Progress.
        /// </summary>
        internal static string ReplicationStateInProgress {
            get {
                return ResourceManager.GetString("ReplicationStateInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Not Enabled.
        /// </summary>
        internal static string ReplicationStateNotEnabled {
            get {
                return ResourceManager.GetString("ReplicationStateNotEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Pending Initial Replication.
        /// </summary>
        internal static string ReplicationStatePendingInitialReplication {
            get {
                return ResourceManager.GetString("ReplicationStatePendingInitialReplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Primary Synced Replication Complete.
        /// </summary>
        internal static string ReplicationStatePrimarySyncedReplicationComplete {
            get {
                return ResourceManager.GetString("ReplicationStatePrimarySyncedReplicationComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ready For Initial Replication.
        /// </summary>
        internal static string ReplicationStateReadyForInitialReplication {
            get {
                return ResourceManager.GetString("ReplicationStateReadyForInitialReplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Replication Enabled.
        /// </summary>
        internal static string ReplicationStateReplicationEnabled {
            get {
                return ResourceManager.GetString("ReplicationStateReplicationEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Replication Error.
        /// </summary>
        internal static string ReplicationStateReplicationError {
            get {
                return ResourceManager.GetString("ReplicationStateReplicationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Replication Paused.
        /// </summary>
        internal static string ReplicationStateReplicationPaused {
            get {
                return ResourceManager.GetString("ReplicationStateReplicationPaused", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Resynchronization Required.
        /// </summary>
        internal static string ReplicationStateResynchronizationRequired {
            get {
                return ResourceManager.GetString("ReplicationStateResynchronizationRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Resynchronize Suspended.
        /// </summary>
        internal static string ReplicationStateResynchronizeSuspended {
            get {
                return ResourceManager.GetString("ReplicationStateResynchronizeSuspended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Resynchronizing.
        /// </summary>
        internal static string ReplicationStateResynchronizing {
            get {
                return ResourceManager.GetString("ReplicationStateResynchronizing", resourceCulture);
            }
        }
    }
}
