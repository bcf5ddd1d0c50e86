/*
 * Reads the hotel license name and room count from the Oracle PMS database. The connection string,
 * pms type and resort all come from the encrypted settings file through
 * LicenseManager.GetLicenseSettings. GetLicenseName picks one of two queries by pms type and maps
 * the first row into a PMSLicense. GetDBLicenseName skips the database for one pms type and
 * returns the name stored in the settings.
 */
using System;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace PMSMonitor
{
    public class PMSLicense
    {
        public string licenseName;
        public string licenseNameMD5;
        public int numberRooms;
    }



    public class DatabaseProvider
    {

        /// <summary>
        /// Oracle errors are logged with both the message and the SQL text, and an empty table
        /// named "table" is returned. Callers therefore see zero rows instead of an exception. Fill
        /// opens the connection if it is closed and closes it again afterwards.
        /// </summary>
        static DataTable SelectSql(string sql, OracleConnection connection, params OracleParameter[] parameters)
        {
            DataTable result = new DataTable();
            result.TableName = "table";
            try
            {
                OracleCommand cmd = new OracleCommand(sql, connection);
                foreach (OracleParameter parameter in parameters)
                {
                    cmd.Parameters.Add(parameter);
                }
                OracleDataAdapter adapter = new OracleDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(result);
            }
            catch (Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug(string.Format("SelectSql->error->{0}", ex.Message));
                GALVOTOConfigurator.Class_Log.Instance.Debug(string.Format("SelectSql->error->{0}", sql));
            }
            return result;
        }


        public static PMSLicense GetLicenseName(string connectionString, string pmsType, string resort)
        {
            string sql = "";
            OracleParameter[] parameters = new OracleParameter[0];
            Console.WriteLine(pmsType);
            // The comparison ignores case. This branch binds resort as the :resort parameter and
            // reads only the active row for that application.
            if (pmsType.ToUpper() == "OPERA")
            {
                sql = "select resort_name as license_name, nvl(number_rooms, 0) as number_rooms from Installed_app_licenses where resort = :resort and active_yn = 'Y' and application = 'OPERA PMS'";
                parameters = new OracleParameter[] { new OracleParameter("resort", resort) };
            }
            else
            {
                // The other branch reads two rows of a name/value table by name and binds no
                // parameters.
                sql = string.Format("select  w1.wuss_value as license_name, nvl(w2.wuss_value, 0) as number_rooms from wuss w1, wuss w2 where w1.wuss_name='Hotelid' and w2.wuss_name='v8maxroom'", resort);
            }

            PMSLicense result = new PMSLicense();
            OracleConnection connection = new OracleConnection(connectionString);

            using (DataTable table = SelectSql(sql, connection, parameters))
            {

                // Only the first row is used. number_rooms defaults to 0 through nvl, and
                // int.Parse throws on any non-integer text. With no rows, the result keeps a null
                // name and 0 rooms, so the method never returns null.
                if (table.Rows.Count > 0)
                {
                    result.licenseName = table.Rows[0]["license_name"].ToString();
                    result.numberRooms = int.Parse(table.Rows[0]["number_rooms"].ToString());
                    return result;
                }
            }
            connection.Close();
            return result;
        }






        public static string GetDBLicenseName()
        {
            GALVOTOConfigurator.Class_Log.Instance.Debug("GetDBLicenseName->begin");

            LicenseManager.LicenseSettings settings = LicenseServer.HTTPServer.LicenseManager.GetLicenseSettings();
            // For this pms type the license name from the settings file is returned without a
            // database query.
            if (settings.pmsType == "MICROS")
            {
                return settings.licenseName;
            }

            PMSLicense pmsLicense = GetLicenseName(settings.dbConnectionString, settings.pmsType, settings.resort);
            if (pmsLicense != null)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("GetDBLicenseName->pmsLicense->" + pmsLicense.licenseName);
                GALVOTOConfigurator.Class_Log.Instance.Debug("GetDBLicenseName->pmsLicenseMD5->" + pmsLicense.licenseNameMD5);
                return pmsLicense.licenseName;
            }
            else
            {

                return "";
            }
        }

        /// <summary>
        /// Decrypts main.lic on each call and returns its dbConnectionString. Exceptions from
        /// reading or decrypting the file propagate to the caller.
        /// </summary>
        public static string GetDBConnectionString()
        {
            LicenseManager.LicenseSettings settings = LicenseServer.HTTPServer.LicenseManager.GetLicenseSettings();
            return settings.dbConnectionString;
        }
    }
}
