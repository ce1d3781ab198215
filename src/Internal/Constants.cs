#region Auto-generated

namespace Sage.MINOVIO.TransactionService.Internal
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Constants
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Constants()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Sage.MINOVIO.TransactionService.Internal.Constants", typeof(Constants).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }


        internal static string AllBatchSourcesOperationSet
        {
            get
            {
                return ResourceManager.GetString("AllBatchSourcesOperationSet", resourceCulture);
            }
        }

        internal static string ApplicationOfOriginParameter
        {
            get
            {
                return ResourceManager.GetString("ApplicationOfOriginParameter", resourceCulture);
            }
        }

        internal static string ApplicationOfOriginProperty
        {
            get
            {
                return ResourceManager.GetString("ApplicationOfOriginProperty", resourceCulture);
            }
        }

        internal static string BatchDateColumn
        {
            get
            {
                return ResourceManager.GetString("BatchDateColumn", resourceCulture);
            }
        }

        internal static string BatchDateProperty
        {
            get
            {
                return ResourceManager.GetString("BatchDateProperty", resourceCulture);
            }
        }

        internal static string BatchDescriptionProperty
        {
            get
            {
                return ResourceManager.GetString("BatchDescriptionProperty", resourceCulture);
            }
        }

        internal static string BatchEntity
        {
            get
            {
                return ResourceManager.GetString("BatchEntity", resourceCulture);
            }
        }

        internal static string BatchFriendlyIdColumn
        {
            get
            {
                return ResourceManager.GetString("BatchFriendlyIdColumn", resourceCulture);
            }
        }

        internal static string BatchFriendlyIdParameter
        {
            get
            {
                return ResourceManager.GetString("BatchFriendlyIdParameter", resourceCulture);
            }
        }

        internal static string BatchIdColumn
        {
            get
            {
                return ResourceManager.GetString("BatchIdColumn", resourceCulture);
            }
        }

        internal static string BatchIdParameter
        {
            get
            {
                return ResourceManager.GetString("BatchIdParameter", resourceCulture);
            }
        }

        internal static string BatchIdProperty
        {
            get
            {
                return ResourceManager.GetString("BatchIdProperty", resourceCulture);
            }
        }

        internal static string BatchInfoParameter
        {
            get
            {
                return ResourceManager.GetString("BatchInfoParameter", resourceCulture);
            }
        }

        internal static string BatchManagerParameter
        {
            get
            {
                return ResourceManager.GetString("BatchManagerParameter", resourceCulture);
            }
        }

        internal static string BatchSourceByBatchSourceValueOperationSet
        {
            get
            {
                return ResourceManager.GetString("BatchSourceByBatchSourceValueOperationSet", resourceCulture);
            }
        }

        internal static string BatchSourceByOriginOperationSet
        {
            get
            {
                return ResourceManager.GetString("BatchSourceByOriginOperationSet", resourceCulture);
            }
        }

        internal static string BatchSourceColumn
        {
            get
            {
                return ResourceManager.GetString("BatchSourceColumn", resourceCulture);
            }
        }

        internal static string BatchSourceEntity
        {
            get
            {
                return ResourceManager.GetString("BatchSourceEntity", resourceCulture);
            }
        }

        internal static string BatchSourceIdColumn
        {
            get
            {
                return ResourceManager.GetString("BatchSourceIdColumn", resourceCulture);
            }
        }

        internal static string BatchSourceParameter
        {
            get
            {
                return ResourceManager.GetString("BatchSourceParameter", resourceCulture);
            }
        }

        internal static string BatchSourcesSelect_FORMAT
        {
            get
            {
                return ResourceManager.GetString("BatchSourcesSelect_FORMAT", resourceCulture);
            }
        }

        internal static string BatchSourceTable
        {
            get
            {
                return ResourceManager.GetString("BatchSourceTable", resourceCulture);
            }
        }

        internal static string BatchSourceValueColumn
        {
            get
            {
                return ResourceManager.GetString("BatchSourceValueColumn", resourceCulture);
            }
        }

        internal static string BatchSourceValueParameter
        {
            get
            {
                return ResourceManager.GetString("BatchSourceValueParameter", resourceCulture);
            }
        }

        internal static string BatchTableName
        {
            get
            {
                return ResourceManager.GetString("BatchTableName", resourceCulture);
            }
        }

        internal static string BatchTypeProperty
        {
            get
            {
                return ResourceManager.GetString("BatchTypeProperty", resourceCulture);
            }
        }

        internal static string CommonBatchInformationConstructor
        {
            get
            {
                return ResourceManager.GetString("CommonBatchInformationConstructor", resourceCulture);
            }
        }

        internal static string CommonBatchManager_CleanupUnusedBatch
        {
            get
            {
                return ResourceManager.GetString("CommonBatchManager_CleanupUnusedBatch", resourceCulture);
            }
        }

        internal static string CommonBatchManager_CreateNewBatch
        {
            get
            {
                return ResourceManager.GetString("CommonBatchManager_CreateNewBatch", resourceCulture);
            }
        }

        internal static string CommonBatchManagerConstructor
        {
            get
            {
                return ResourceManager.GetString("CommonBatchManagerConstructor", resourceCulture);
            }
        }

        internal static string CommonBatchRowParameter
        {
            get
            {
                return ResourceManager.GetString("CommonBatchRowParameter", resourceCulture);
            }
        }

        internal static string DefaultCulture
        {
            get
            {
                return ResourceManager.GetString("DefaultCulture", resourceCulture);
            }
        }

        internal static string DevIdParameter
        {
            get
            {
                return ResourceManager.GetString("DevIdParameter", resourceCulture);
            }
        }

        internal static string GetTransactionCountForBatchOperationSet
        {
            get
            {
                return ResourceManager.GetString("GetTransactionCountForBatchOperationSet", resourceCulture);
            }
        }

        internal static string NewBatchOperationSet
        {
            get
            {
                return ResourceManager.GetString("NewBatchOperationSet", resourceCulture);
            }
        }

        internal static string OriginColumn
        {
            get
            {
                return ResourceManager.GetString("OriginColumn", resourceCulture);
            }
        }

        internal static string OriginParameter
        {
            get
            {
                return ResourceManager.GetString("OriginParameter", resourceCulture);
            }
        }

        internal static string ParentBatchParameter
        {
            get
            {
                return ResourceManager.GetString("ParentBatchParameter", resourceCulture);
            }
        }

        internal static string SelectBatchByBatchIdOperationSet
        {
            get
            {
                return ResourceManager.GetString("SelectBatchByBatchIdOperationSet", resourceCulture);
            }
        }

        internal static string SelectByBatchFriendlyIdBatchSourceOperationSet
        {
            get
            {
                return ResourceManager.GetString("SelectByBatchFriendlyIdBatchSourceOperationSet", resourceCulture);
            }
        }

        internal static string SessionParameter
        {
            get
            {
                return ResourceManager.GetString("SessionParameter", resourceCulture);
            }
        }

        internal static string SessionStateParameter
        {
            get
            {
                return ResourceManager.GetString("SessionStateParameter", resourceCulture);
            }
        }

        internal static string SourceDescriptionParameter
        {
            get
            {
                return ResourceManager.GetString("SourceDescriptionParameter", resourceCulture);
            }
        }

        internal static string SourceDescriptionProperty
        {
            get
            {
                return ResourceManager.GetString("SourceDescriptionProperty", resourceCulture);
            }
        }

        internal static string SourceProperty
        {
            get
            {
                return ResourceManager.GetString("SourceProperty", resourceCulture);
            }
        }

        internal static string StrBatchSource
        {
            get
            {
                return ResourceManager.GetString("StrBatchSource", resourceCulture);
            }
        }

        internal static string TransactionAbbrParameter
        {
            get
            {
                return ResourceManager.GetString("TransactionAbbrParameter", resourceCulture);
            }
        }

        internal static string TransactionBatchConstructor
        {
            get
            {
                return ResourceManager.GetString("TransactionBatchConstructor", resourceCulture);
            }
        }

        internal static string TransactionEntity
        {
            get
            {
                return ResourceManager.GetString("TransactionEntity", resourceCulture);
            }
        }

        internal static string TransactionService_CreateTransactionBatch
        {
            get
            {
                return ResourceManager.GetString("TransactionService_CreateTransactionBatch", resourceCulture);
            }
        }

        internal static string TransactionServiceFactoryCreate
        {
            get
            {
                return ResourceManager.GetString("TransactionServiceFactoryCreate", resourceCulture);
            }
        }

        internal static string TransactionServiceFactoryCreateNewTransactionBatch
        {
            get
            {
                return ResourceManager.GetString("TransactionServiceFactoryCreateNewTransactionBatch", resourceCulture);
            }
        }

        internal static string TransactionServiceParameter
        {
            get
            {
                return ResourceManager.GetString("TransactionServiceParameter", resourceCulture);
            }
        }

        internal static string TransactionTableName
        {
            get
            {
                return ResourceManager.GetString("TransactionTableName", resourceCulture);
            }
        }

        internal static string Uninitialized
        {
            get
            {
                return ResourceManager.GetString("Uninitialized", resourceCulture);
            }
        }
    }
}
#endregion
