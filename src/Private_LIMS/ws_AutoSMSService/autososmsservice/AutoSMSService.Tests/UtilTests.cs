/*
 * Checks Util's login lookup, its transaction helpers and its hex and number conversions against
 * the test database and fixed values.
 */
using System;
using MySql.Data.MySqlClient;
using Xunit;

public class UtilTests
{
    [Fact]
    public void ValidateLoginAcceptsOnlyTheMatchingPassword()
    {
        Util.exeQuery("delete from f_login; insert into f_login(username,PASSWORD,RoleId,active) values('labtech','secret',177,1)");

        // ValidateLogin answers with the strings 1 and 0, not a bool.
        Assert.Equal("1", Util.ValidateLogin("labtech", "secret"));
        Assert.Equal("0", Util.ValidateLogin("labtech", "wrong"));
    }

    [Fact]
    public void TransactionHelpersSeeTheirRowUntilRollback()
    {
        Util.exeQuery("delete from sms");
        MySqlConnection con = Util.GetMySqlCon();
        con.Open();
        MySqlTransaction tnx = con.BeginTransaction();

        Util.exeTnx(tnx, "insert into sms(MOBILE_NO,SMS_TEXT) values('9876543210','In a transaction')");
        // exeScalarTnx sees the uncommitted row because it runs on the same transaction.
        Assert.Equal("In a transaction", Util.exeScalarTnx(tnx, "select SMS_TEXT from sms"));
        tnx.Rollback();
        con.Close();

        Assert.Equal("0", Util.exeScalar("select count(*) from sms"));
    }

    [Fact]
    public void ConvertsHexAndLabNumbers()
    {
        Assert.Equal("4142", Util.ConvertToHex("AB"));
        Assert.Equal("AB", Util.HexString2Ascii("41 42"));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, Util.HexStringToByteArray("0A FF"));
        // Each byte is followed by a space, the last one too.
        Assert.Equal("0A FF ", Util.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }));
        Assert.Equal("1510002", Util.getLabNo_To_Machine("150100100002"));
        // DBNull gives 0 and whitespace gives an empty string.
        Assert.Equal(0, Util.GetInt(DBNull.Value));
        Assert.Equal("", Util.GetString(" "));
    }
}
