using System;
using System.Globalization;
using Bralalia.Utils;
using Xunit;

namespace APIWeb.Tests.Framework
{
    /// <summary>The Bralalia.Utils rules the actions' guards and conversions rest on.</summary>
    public class UtilsTests
    {
        [Fact]
        public void IsNull_is_true_for_null_DBNull_empty_and_blank_only()
        {
            Assert.True(ValidateHelper.IsNull(null));
            Assert.True(ValidateHelper.IsNull(DBNull.Value));
            Assert.True(ValidateHelper.IsNull(""));
            Assert.True(ValidateHelper.IsNull("  "));
            Assert.False(ValidateHelper.IsNull("0"));
            Assert.True(((string)null).IsNull());
            Assert.True(" ".IsNull());
            Assert.False("x".IsNull());
        }

        [Fact]
        public void To_falls_back_on_values_it_cannot_convert()
        {
            Assert.Equal(0, "abc".To<int>());
            Assert.Equal(5, "abc".To<int>(5));
            Assert.Equal(5, ((string)null).To<int>(5));
            Assert.Equal(12, " 12 ".To<int>());
            Assert.Equal(0, GConvert.To<int>(DBNull.Value));
            Assert.Equal(3, GConvert.To<int>("x", 3));
            Assert.Equal(7, GConvert.To<int>(7L));
            Assert.Equal(2.5m, GConvert.To<decimal>(2.5d));
            Assert.Equal(0m, GConvert.ToDecimal("garbage"));
            Assert.Equal(1.01m, GConvert.ToDecimal("1.005", 2));
        }

        [Fact]
        public void IsNumber_accepts_digits_only()
        {
            Assert.True("129".IsNumber());
            Assert.False("1.2.9".IsNumber());
            Assert.False("V129".IsNumber());
            Assert.False("".IsNumber());
            Assert.False(((string)null).IsNumber());
        }

        [Fact]
        public void GDateTime_formats()
        {
            Assert.True(DateTime.TryParseExact(GDateTime.GetDate(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
            Assert.True(DateTime.TryParseExact(GDateTime.GetDateTime(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
            Assert.Equal(DateTime.Now.ToString("yyyyMM"), GDateTime.GetDateTime("yyyyMM"));
            Assert.Equal("2018-01-02 00:00:00", GDateTime.GetStandardDateTime("2018/1/2"));
            Assert.Equal("2018-01-02 03:04:05", GDateTime.GetStandardDateTime("2018-01-02T03:04:05"));
            Assert.Equal("abc", GDateTime.GetStandardDateTime("abc"));
        }
    }
}
