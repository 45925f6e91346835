using System;
using ZendeLin;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's calculated-property descriptor checks the SQL of a calculated property before it
    /// stores it (CalculatedPropertySQLTextValidator): one SELECT without parameters whose first
    /// two result columns are REFSTR and VALUE.
    /// </summary>
    public class CalculatedPropertySqlTests
    {
        [Fact]
        public void The_calculation_sql_must_select_refstr_and_value()
        {
            var validator = new CalculatedPropertySQLTextValidator();

            validator.ValidateSqlText("SELECT p.REFSTR AS REFSTR, COUNT(a.REFSTR) AS \"Value\" FROM PERSON p JOIN APPLICATION a ON a.OWNER = p.REFSTR GROUP BY p.REFSTR");

            Assert.Throws<CalculatedPropertySQLTextValidationException>(() => validator.ValidateSqlText("SELECT REFSTR, NAME FROM PERSON"));
            Assert.Throws<CalculatedPropertySQLTextValidationException>(() => validator.ValidateSqlText("SELECT REFSTR, NAME AS VALUE FROM PERSON WHERE NAME = ?"));
            Assert.Throws<CalculatedPropertySQLTextValidationException>(() => validator.ValidateSqlText("DELETE FROM PERSON"));
        }
    }
}
