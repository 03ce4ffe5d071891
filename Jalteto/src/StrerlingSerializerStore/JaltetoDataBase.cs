/*
 * Defines the Sterling database named Sterling Jalteto with two tables: TombstoneModel records
 * keyed by their SyncType, and CARespFile records keyed by fileId.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Wintellect.Sterling.Database;
using CloudAPI_Task;

namespace StrerlingSerializerStore
{
    public class JaltetoDataBase : BaseDatabaseInstance
    {
        public const string STERLING_JALTETO = "Sterling Jalteto";


        /// <summary>
        /// Each table definition pairs a stored type with the lambda that extracts its key; here
        /// the key types are Type and long.
        /// </summary>
        protected override List<ITableDefinition> _RegisterTables()
        {
            return new List<ITableDefinition>
            {
                CreateTableDefinition<TombstoneModel, Type>(c => c.SyncType),
                 CreateTableDefinition<CARespFile, long>(file => file.fileId)
            };

        }

        public override string Name
        {
            get { return STERLING_JALTETO; }
        }

     


    }
}
