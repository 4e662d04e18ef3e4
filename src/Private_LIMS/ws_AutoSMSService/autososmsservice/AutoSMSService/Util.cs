/*
 * Static helpers shared by the service. They read settings from AppSettings and run MySQL
 * statements, and each database call opens its own connection from the ConnectionString setting.
 * They also convert null, DBNull or blank values to defaults, convert between hex and text, and
 * delete old log files. SMSSender uses getApp, getDT, ExecuteDML, GetString, GetInt and DeleteLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using System.Data;
using System.IO;

using MySql.Data.MySqlClient;

public static class Util
{

    /// <summary>
    /// Single-byte control codes, with one-element static arrays holding them below. The arrays are
    /// shared instances, so writing to an element changes it for every user.
    /// </summary>
    public const byte ENQ = 0x05; //5
    public const byte ACK = 0x06; //6
    public const byte NAK = 0x15; //21
    public const byte EOT = 0x04; //4

    public const byte ETX = 0x03; //3
    public const byte ETB = 0x17; // 23
    public const byte STX = 0x2; //2
    public const byte NEWLINE = 0x0A; //10

    public static byte[] ACK_BUFF = new byte[] { ACK };
    public static byte[] ENQ_BUFF = new byte[] { ENQ };
    public static byte[] NAK_BUFF = new byte[] { NAK };
    public static byte[] EOT_BUFF = new byte[] { EOT };

    public static string getConString()
    {
        return Util.getApp("ConnectionString");
    }

    /// <summary>
    /// Parameterized count of active rows for the trimmed username and password with the fixed role
    /// filter. It returns "1" when the count is above zero and "0" otherwise. A null argument
    /// throws before any connection is made.
    /// </summary>
    public static string ValidateLogin(string Username, string Password)
    {
        MySqlConnection myconn = new MySqlConnection(getConString());
        MySqlCommand mycmd = new MySqlCommand();
        mycmd.CommandText = "SELECT count(*) FROM f_login WHERE username=@Username AND PASSWORD=@Password AND `RoleId`='177' AND active=1;";
        mycmd.CommandType = CommandType.Text;
        mycmd.Parameters.AddWithValue("@Username", Username.Trim());
        mycmd.Parameters.AddWithValue("@Password", Password.Trim());
        mycmd.Connection = myconn;
        myconn.Open();
        int intResult = 0;
        try
        {
            intResult = GetInt(mycmd.ExecuteScalar());
        }
        finally
        {
            if (myconn.State == ConnectionState.Open)
            {
                myconn.Close();
                myconn.Dispose();
            }
        }
        if (intResult > 0)
        {
            return "1";
        }
        else
        {
            return "0";
        }
    }
    public static string getApp(string str)
    {
        // A missing or blank key yields "", never null.
        return Util.GetString(ConfigurationManager.AppSettings[str]);
    }

    public static void setApp(string strKey, string strValue)
    {
        ConfigurationManager.AppSettings.Set(strKey, strValue);
    }

    /// <summary>
    /// Default Guid text with hyphens removed, which gives 32 lowercase hex characters.
    /// </summary>
    public static string getHash()
    {
        return GetString(Guid.NewGuid()).Replace("-", "");
    }
    public static MySqlConnection GetMySqlCon()
    {
        MySqlConnection myconn = new MySqlConnection(getConString());
        return myconn;
    }

    /// <summary>
    /// Opens, runs and closes a connection within the call; the finally block closes it even when
    /// the statement throws.
    /// </summary>
    public static void exeQuery(string qstr)
    {
        MySqlConnection myconn = new MySqlConnection(getConString());
        MySqlCommand mycmd = new MySqlCommand();
        mycmd.CommandText = qstr;
        mycmd.CommandType = CommandType.Text;
        mycmd.Connection = myconn;
        myconn.Open();
        try
        {
            mycmd.ExecuteNonQuery();
        }
        finally
        {
            if (myconn.State == ConnectionState.Open)
            {
                myconn.Close();
                myconn.Dispose();
            }
        }
    }


    /// <summary>
    /// Runs the statement inside a transaction and commits only when at least one row is affected.
    /// Zero rows cause a rollback and a false result, for example an UPDATE whose IN list matches
    /// no SMS_ID. An exception from ExecuteNonQuery goes up to the caller.
    /// </summary>
    public static bool ExecuteDML(string strQuery)
    {
        MySqlConnection mycon = GetMySqlCon();
        if (mycon.State == ConnectionState.Closed)
        {
            mycon.Open();
        }
        MySqlTransaction Trans = mycon.BeginTransaction();
        int Result = MySqlHelper.ExecuteNonQuery(mycon, strQuery);
        if (Result > 0)
        {
            Trans.Commit();
            Trans.Dispose();
            if (mycon.State == ConnectionState.Open)
            {
                mycon.Close();
                mycon.Dispose();
            }
            return true;
        }
        else
        {
            Trans.Rollback();
            Trans.Dispose();
            if (mycon.State == ConnectionState.Open)
            {
                mycon.Close();
                mycon.Dispose();
            }
            return false;
        }
    }

    /// <summary>
    /// The adapter opens and closes its own connection during Fill.
    /// </summary>
    public static DataSet getDS(string qstr)
    {
        DataSet ds = new DataSet();
        MySqlDataAdapter adpt = new MySqlDataAdapter(qstr, Util.getConString());
        adpt.Fill(ds);
        return ds;
    }
    public static DataTable getDT(string qstr)
    {
        DataSet ds = new DataSet();
        MySqlDataAdapter adpt = new MySqlDataAdapter(qstr, Util.getConString());
        adpt.Fill(ds);
        // ds is always non-null here, so the first result set is returned.
        if (ds != null)
            return ds.Tables[0];
        return null;
    }

    /// <summary>
    /// Runs on the transaction's connection and leaves commit, rollback and closing to the caller.
    /// </summary>
    public static void exeTnx(MySqlTransaction tnx, string qstr)
    {
        MySqlCommand mycmd = new MySqlCommand();
        mycmd.CommandText = qstr;
        mycmd.Connection = tnx.Connection;
        mycmd.Transaction = tnx;
        mycmd.CommandType = CommandType.Text;
        mycmd.ExecuteNonQuery();
    }

    public static string exeScalar(string qstr)
    {
        MySqlConnection myconn = new MySqlConnection(getConString());
        MySqlCommand mycmd = new MySqlCommand();
        mycmd.CommandText = qstr;
        mycmd.CommandType = CommandType.Text;
        mycmd.Connection = myconn;
        myconn.Open();
        string str = "";
        try
        {
            str = Util.GetString(mycmd.ExecuteScalar());
        }
        finally
        {
            if (myconn.State == ConnectionState.Open)
            {
                myconn.Close();
                myconn.Dispose();
            }
        }
        return str;
    }

    public static string exeScalarTnx(MySqlTransaction tnx, string qstr)
    {
        MySqlCommand mycmd = new MySqlCommand();
        mycmd.CommandText = qstr;
        mycmd.Connection = tnx.Connection;
        mycmd.Transaction = tnx;
        mycmd.CommandType = CommandType.Text;
        // When the query returns no row, ExecuteScalar gives null and ToString throws.
        return mycmd.ExecuteScalar().ToString();
    }


    /// <summary>
    /// Null, DBNull or blank gives 0. Otherwise int.Parse is used, so " 7 " gives 7 while "12.5"
    /// throws a FormatException. The Get helpers below follow the same pattern with their own
    /// types.
    /// </summary>
    public static int GetInt(object obj)
    {
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return 0;
        return int.Parse(obj.ToString());
    }
    public static long GetLong(object obj)
    {
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return 0;
        return long.Parse(obj.ToString());
    }
    public static decimal GetDecimal(object obj)
    {
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return 0;
        return decimal.Parse(obj.ToString());
    }
    public static float GetFloat(object obj)
    {
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return 0;
        return float.Parse(obj.ToString());
    }
    public static double GetDouble(object obj)
    {
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return 0;
        return double.Parse(obj.ToString());
    }
    public static DateTime GetDateTime(object obj)
    {
        // Empty input maps to DateTime.MinValue instead of throwing.
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return GetMinDateTime();
        return DateTime.Parse(obj.ToString());
    }
    public static DateTime GetMinDateTime()
    {
        return DateTime.MinValue;
    }
    public static string GetString(Object obj)
    {
        // Whitespace-only input gives "", but other strings come back untrimmed, so " a " stays "
        // a ".
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return "";
        return obj.ToString();
    }
    public static bool GetBoolean(Object obj)
    {
        if (obj == null || Convert.IsDBNull(obj) || obj.ToString().Trim() == "")
            return false;
        // Boolean.Parse accepts "true" or "False" in any case; "1" throws.
        return Boolean.Parse(obj.ToString());
    }
    public static bool isNumeric(string val)
    {
        double result;
        // Float style allows a sign, a decimal point, an exponent and whitespace, but no group
        // separators, so "1,000" is false under en-US.
        return double.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out result);
    }
   
    public static string HexString2Ascii(string hexString)
    {
        hexString = hexString.Replace(" ", "");
        StringBuilder sb = new StringBuilder();
        // Reads the string two characters at a time, so a trailing odd character is ignored. For
        // example, "41 42" gives "AB" and "414" gives "A".
        for (int i = 0; i <= hexString.Length - 2; i += 2)
        {
            sb.Append(Convert.ToChar(int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber)));
        }
        return sb.ToString();
    }
    public static string ConvertToHex(string asciiString)
    {
        string hex = "";
        foreach (char c in asciiString)
        {
            // x2 sets only a minimum width, so a character above 0xFF yields more than two digits,
            // and HexString2Ascii cannot read such output back.
            hex += String.Format("{0:x2}", Convert.ToUInt32(c));
        }
        return hex.ToUpper();
    }
    public static byte[] HexStringToByteArray(string s)
    {
        s = s.Replace(" ", "");
        byte[] buffer = new byte[s.Length / 2];
        // An odd-length string throws here on its last Substring.
        for (int i = 0; i < s.Length; i += 2)
            buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
        return buffer;
    }
    public static string ByteArrayToHexString(byte[] data)
    {
        StringBuilder sb = new StringBuilder(data.Length * 3);
        foreach (byte b in data)
            sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
        return sb.ToString().ToUpper();
    }
    public static string getLabNo_To_Machine(string LabNo)
    {
        //1501  [ 1] 000002
        string str = LabNo.Remove(2, 4);
        // Traced on "ABCDEFGHIJKL": Remove(2,4) gives "ABGHIJKL", then Remove(4,1) gives
        // "ABGHJKL". Input shorter than six characters throws.
        str = str.Remove(4, 1);
        return str;
    }
    public static string getMachine_To_LabNo(string MachineCode)
    {
        // Returns the input unchanged.
        return MachineCode;
    }

    public static void DeleteLog()
    {

        // Deletes .txt files in DataLog under the base directory whose creation time is more than
        // 7 days old. A missing folder makes GetFiles throw.
        DirectoryInfo info = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "/DataLog");
        foreach (FileInfo fileInfo in info.GetFiles("*.txt"))
        {

            if (DateTime.UtcNow - fileInfo.CreationTimeUtc > TimeSpan.FromDays(7))
            {
                File.Delete(fileInfo.FullName);
            }
        }
    }

}
