/*
 * Prepares bulk writes of trace rows to a SQL Server table. CreateTraceDataAdapter builds a
 * SqlDataAdapter whose insert command maps each requested column to a parameter. It also hands
 * back an empty DataTable with the same columns, always including BinaryData.
 * CreateTraceStartRecord then makes a row for such a table whose BinaryData holds an embedded
 * header resource, with the server name and a version byte written in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Tools
{
    public class WriterHelpers
    {   

        #region SqlServer 2000
        /// <summary>
        /// The connection is created but not opened; SqlDataAdapter.Update opens and closes it as
        /// needed. Every column name other than RowNumber must exist in schema.Columns, because its
        /// definition supplies both the parameter's SqlDbType and the DataTable column type.
        /// </summary>
        public static SqlDataAdapter CreateTraceDataAdapter(DbTools.Common.RecentConnection connection, ITraceSchema schema, List<string> columns, out DataTable dataTableForInsert)
        {

            SqlDataAdapter dataAdapter = new SqlDataAdapter();
            //Now generate suitable insert command
            dataAdapter.InsertCommand = new SqlCommand();
            dataAdapter.InsertCommand.Connection = new SqlConnection(EvvaVo.DbTools.Plugin.SqlClientTools.Server.GetConnectionString(connection));

            dataTableForInsert = new DataTable();

            
            StringBuilder sbCommandText = new StringBuilder();
            StringBuilder sbParamPlaceholders = new StringBuilder();

            sbCommandText.Append("INSERT ");
            string owner = "dbo";
            if (!string.IsNullOrEmpty(connection.TableOwnerName))
                owner = connection.TableOwnerName;
            // Doubling each closing bracket keeps the owner inside its brackets. The owner falls
            // back to dbo when the connection names none.
            sbCommandText.Append("[" + owner.Replace("]", "]]") + "].");

            sbCommandText.Append("[" + (connection.TableName ?? string.Empty).Replace("]", "]]") + "] (");
            // For example, the columns EventClass, RowNumber, TextData yield "[EventClass],
            // [TextData]" and "@EventClass, @TextData". FindIndex starting at i + 1 returns -1
            // after the last written column, so no separator trails.
            for (int i = 0; i < columns.Count; i++)
            {
                string colName = columns[i];
                ITraceColumnDef colDef = schema.Columns[colName];

                // RowNumber is left out of both the insert statement and the DataTable.
                if (colName != "RowNumber")
                {
                    sbCommandText.Append("[" + colName + "]");
                    sbParamPlaceholders.Append("@" + colName);

                    SqlParameter param = new SqlParameter("@" + colName, (SqlDbType)colDef.SqlType);
                    param.SourceVersion = DataRowVersion.Current;
                    param.SourceColumn = colName;

                    dataAdapter.InsertCommand.Parameters.Add(param);

                    // A separator follows only when a later column is written.
                    if (columns.FindIndex(i + 1, c => c != "RowNumber") > -1)
                    {
                        sbCommandText.Append(", ");
                        sbParamPlaceholders.Append(", ");
                    }

                    dataTableForInsert.Columns.Add(colName, colDef.DataType);
                }
            }


            // BinaryData is added when absent, so every table built here can take the header that
            // CreateTraceStartRecord writes. The comma goes in only when an earlier column was
            // written.
            if (columns.IndexOf("BinaryData") == -1)
            {
                if (sbParamPlaceholders.Length > 0)
                {
                    sbCommandText.Append(", ");
                    sbParamPlaceholders.Append(", ");
                }
                sbCommandText.Append("[BinaryData]");
                sbParamPlaceholders.Append("@BinaryData");

                SqlParameter paramBinary = new SqlParameter("@BinaryData", SqlDbType.Binary);
                paramBinary.SourceVersion = DataRowVersion.Current;
                paramBinary.SourceColumn = "BinaryData";
                dataAdapter.InsertCommand.Parameters.Add(paramBinary);
                dataTableForInsert.Columns.Add("BinaryData", typeof(byte[]));
            }


            // The finished text has the form INSERT [owner].[table] ([A], [B]) VALUES (@A, @B).
            sbCommandText.Append(") VALUES (");
            sbCommandText.Append(sbParamPlaceholders.ToString());
            sbCommandText.Append(")");


            dataAdapter.InsertCommand.CommandText = sbCommandText.ToString();

            return dataAdapter;
        }

        #endregion

        /// <summary>
        /// The row is created from data but not added to it; the caller must add it. The schema
        /// needs an EventClass column whose lookup list maps "TraceStart" back to a stored value.
        /// The data table needs a BinaryData column, which CreateTraceDataAdapter always provides.
        /// The header resource is chosen by the schema's type.
        /// </summary>
        public static DataRow CreateTraceStartRecord(DataTable data, ITraceSchema schema, string tracingServerName, SqlTraceVersion traceVersion)
        {
            object trcStartEventClass = schema.Columns["EventClass"].GetValueByLookup("TraceStart");
            
            DataRow rowStartTrace = data.NewRow();
            if (data.Columns.IndexOf("EventClass") > -1)
                rowStartTrace["EventClass"] = trcStartEventClass;

            System.IO.Stream stream = null;
            if(schema is SqlAnalysisServicesTraceSchema)
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalbemex.TraceAnalyzer.ssastrcheader.bin");
            else if(schema is SqlServerTraceSchema )
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalbemex.TraceAnalyzer.dbtrcheader.bin");
           
          
            byte[] binHeader = new byte[stream.Length];
            stream.Read(binHeader, 0, (int)stream.Length);
            stream.Close();

            //Replace new Server 
            //First 391 bytes is the SQL metadata header of SQLServer
            if (binHeader.Length > 390)
            {
                // Byte 390 is overwritten with 9 for SqlServer2005, 10 for SqlServer2008 and 8 for
                // any other version.
                if (traceVersion == SqlTraceVersion.SqlServer2005)
                    binHeader[390] = Convert.ToByte(9);
                else if (traceVersion == SqlTraceVersion.SqlServer2008)
                    binHeader[390] = Convert.ToByte(10);
                else
                    binHeader[390] = Convert.ToByte(8);
            }
            // The header is treated as UTF-16 text so that SERVERNAME can be replaced. The result
            // grows or shrinks by two bytes for each character of difference; a five-character
            // name, for example, makes it ten bytes shorter.
            string headerText = System.Text.Encoding.Unicode.GetString(binHeader);
            headerText = headerText.Replace("SERVERNAME", tracingServerName);
            binHeader = System.Text.Encoding.Unicode.GetBytes(headerText);

            rowStartTrace["BinaryData"] = binHeader;

            return rowStartTrace;
        }

    }
}
