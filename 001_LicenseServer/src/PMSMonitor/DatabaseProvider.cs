/*
 * Reads a hotel's license name and room count from an Oracle database. GetDBLicenseName takes the
 * connection string, PMS type and resort from the license settings and hands them to
 * GetLicenseName. GetLicenseName picks one of two queries by PMS type and runs it through
 * SelectSql. SelectSql shows any error in a message box instead of throwing, so a failed query
 * yields an empty table and then a license with default fields.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using DevExpress.XtraEditors;

namespace PMSMonitor
{
    public class DatabaseProvider
    {
        /// <summary>
        /// Any exception is swallowed after the message box, and the table returned may be empty.
        /// OracleDataAdapter.Fill opens a closed connection and closes it again, so callers pass it
        /// unopened.
        /// </summary>
        private static DataTable SelectSql(string sql, OracleConnection connection, params OracleParameter[] parameters)
        {
            DataTable dataTable = new DataTable();
            dataTable.TableName = "table";

            try
            {
                OracleDataAdapter oracleDataAdapter = new OracleDataAdapter();
                oracleDataAdapter.SelectCommand = new OracleCommand(sql, connection);
                if (parameters != null)
                {
                    foreach (OracleParameter parameter in parameters)
                    {
                        oracleDataAdapter.SelectCommand.Parameters.Add(parameter);
                    }
                }
                oracleDataAdapter.Fill(dataTable);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "SQL message", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }

            return dataTable;
        }

        public static PMSLicense GetLicenseName(string connectionString, string pmsType, string resort)
        {
            string sql = "";
            OracleParameter[] parameters = new OracleParameter[0];

            Console.WriteLine(pmsType);
            // The match ignores case, so "opera" and "Opera" both pick this query. Every other
            // value, including an empty string, takes the wuss query, and a null pmsType throws
            // here.
            if (pmsType.ToUpper() == "OPERA")
            {
                sql = "select resort_name as license_name, nvl(number_rooms, 0) as number_rooms from Installed_app_licenses where resort = :resort and active_yn = 'Y' and application = 'OPERA PMS'";
                // A null resort is bound as DBNull.Value, since a plain null cannot be sent as a
                // parameter value.
                parameters = new OracleParameter[] { new OracleParameter("resort", (object)resort ?? DBNull.Value) };
            }
            else
            {
                sql = string.Format("select w1.wuss_value as license_name, nvl(w2.wuss_value, 0) as number_rooms from wuss w1, wuss w2 where w1.wuss_name='Hotelid' and w2.wuss_name='v8maxroom'", resort);
            }

            PMSLicense license = new PMSLicense();

            OracleConnection connection = new OracleConnection(connectionString);

            using (DataTable dataTable = SelectSql(sql, connection, parameters))
            {
                // Only the first row is read. nvl turns a null room count into 0, so int.Parse
                // gets "0" and yields 0.
                if (dataTable.Rows.Count > 0)
                {
                    license.licenseName = dataTable.Rows[0]["license_name"].ToString();
                    license.numberRooms = int.Parse(dataTable.Rows[0]["number_rooms"].ToString());

                    return license;
                }
            }

            // With no rows, the caller gets a license whose fields were never set.
            return license;
        }

    
        public static string GetDBLicenseName()
        {
            LicenseManager.LicenseSettings settings = LicenseServer.HTTPServer.LicenseManager.GetLicenseSettings();

            if (settings != null)
            {
                PMSLicense license = GetLicenseName(settings.dbConnectionString, settings.pmsType, settings.resort);
                return license.licenseName;
            }

            // Missing settings give an empty name, and the database is never queried.
            return "";
        }
    }
}
