/*
 * Reads the license name and room count that a hotel PMS database holds, over Oracle ADO.NET.
 * GetLicenseName picks one of two queries by PMS type, runs it through SelectSql and copies the
 * first row into a PMSLicense. Query errors are printed and swallowed, so a failed query looks the
 * same as an empty result: a PMSLicense with a null name and zero rooms.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace PMSMonitor
{
    /// <summary>
    /// Defaults to a null licenseName and numberRooms 0 when no row is found.
    /// </summary>
    public class PMSLicense{
        public string licenseName;
        public int numberRooms;
    }
    public class DatabaseProvider
    {
        /// <summary>
        /// The data adapter opens and closes the connection itself when it is closed. Any exception
        /// is written to the console and an empty or partly filled table is returned, so callers
        /// only see zero rows.
        /// </summary>
        private static DataTable SelectSql(String sql, OracleConnection connection, params OracleParameter[] parameters)
        {
            var dataTable = new DataTable();
            dataTable.TableName = "table";

            try
            {
                OracleDataAdapter da = new OracleDataAdapter();
                da.SelectCommand = new OracleCommand(sql, connection);
                da.SelectCommand.Parameters.AddRange(parameters);
                da.Fill(dataTable);
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
            }

            return dataTable;
        }
        /// <summary>
        /// The OPERA match is case-insensitive through ToUpper; a null pmsType throws
        /// NullReferenceException.
        /// </summary>
        public static PMSLicense GetLicenseName(String connectionString, String pmsType, String resort)
        {
            String sql = "";
            var parameters = new OracleParameter[0];
            Console.WriteLine(pmsType);
            if (pmsType.ToUpper() == "OPERA")
            {
                // resort is passed as the bound parameter :resort, and nvl turns a null room count
                // into 0.
                sql = "select resort_name as license_name, nvl(number_rooms, 0) as number_rooms from Installed_app_licenses where resort = :resort and active_yn = 'Y' and application = 'OPERA PMS'";
                parameters = new[] { new OracleParameter("resort", resort) };
            }
            else
            {
                // The format string has no placeholder, so resort does not change this query. It
                // pairs the 'Hotelid' row of wuss with the 'v8maxroom' row as a cross join.
                sql = String.Format("select w1.wuss_value as license_name, nvl(w2.wuss_value, 0) as number_rooms from wuss w1, wuss w2 where w1.wuss_name='Hotelid' and w2.wuss_name='v8maxroom'", resort);
            }
            var pmsLicense = new PMSLicense();
            OracleConnection oraConnection = new OracleConnection(connectionString);

            using (var dt = SelectSql(sql, oraConnection, parameters))
            {
                if (dt.Rows.Count > 0)
                {
                    pmsLicense.licenseName = dt.Rows[0]["license_name"].ToString();
                    // Int32.Parse throws on a non-numeric value, and this method does not catch
                    // it.
                    pmsLicense.numberRooms = Int32.Parse(dt.Rows[0]["number_rooms"].ToString());

                    return pmsLicense;
                }
            }


            // With no rows, numberRooms stays 0, which Program treats as a reason to report an
            // error.
            return pmsLicense;
        
        }
    }
}
