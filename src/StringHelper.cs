using System.Text;
using UnityEngine;
using System;


/// <summary>
/// String helper.
/// </summary>
public static class StringHelper
{

	/// <summary>
	/// Tos the monetary string.
	/// </summary>
	/// <returns>The monetary string.</returns>
	/// <param name="targetNumber">Target number.</param>
	public static string toMonetaryString(this int targetNumber)
	{
		// Culture-dependent grouping, e.g. 1234567 gives "1,234,567" under en-US.
		return string.Format("{0:N0}", targetNumber);
	}

	/// <summary>
	/// 글씨체에 리치 처리를 해줍니다.
	/// </summary>
	/// <returns>The rich string.</returns>
	/// <param name="str">String.</param>
	/// <param name="bold">If set to <c>true</c> bold.</param>
	/// <param name="italic">If set to <c>true</c> italic.</param>
	public static string makeRichString(string str, bool bold, bool italic)
	{
		if(bold)
		{
			// Square-bracket tags, not angle brackets; bold is applied first, so with both flags
			// the output is [i][b]text[/b][/i].
			str = string.Format("[b]{0}[/b]",str);
		}

		if(italic)
		{
			str = string.Format("[i]{0}[/i]",str);
		}
		return str;
	}

	public static string limitStringCount(string str, int max)
	{
		string limitedStr = str;

		// The two dots are added after the cut, so the result can be max + 2 characters long.
		if(str.Length > max)
		{
			limitedStr = str.Substring(0, max);
			limitedStr += "..";
		}

		return limitedStr;
	}

	public static bool IsAlpha(string input) {
		// Null input throws, and an empty string fails because of the +.
		return System.Text.RegularExpressions.Regex.IsMatch(input, @"^[a-zA-Z]+$");
	}

	public static bool IsAlphaNumeric(string input) {
		return System.Text.RegularExpressions.Regex.IsMatch(input, @"^[a-zA-Z0-9]+$");
	}
	
    /// <summary>
    /// 영어, 숫자, 스페이스, [ ] \r \n와 일부 특수문자(_$&%,.~!?()<>+-':/)만 허용됩니다.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
	public static bool isSpecialAlpha(string input)
	{
		// The hyphen is placed last in the class so it is taken literally rather than as a range.
		string checkText = "^[\\[\\]\\r\\na-zA-Z0-9 _$&%,.~!?()<>+:'/-]+$";

		return System.Text.RegularExpressions.Regex.IsMatch(input,checkText);
	}

	/// <summary>
	/// init main info deatil
	/// 초
	/// 분 (1시간 미만)
	/// 시간 (1일 미만)
	/// 일 (1일 이상)일 때의 처리관련
	/// </summary>
	/// <returns>The time to strDHM.</returns>
	/// <param name="ct">Ct.</param>
	public static string convertTimeToStrDHMS(MathHelper.CustomTime ct) {
		// Only the two largest nonzero units are shown, e.g. 1 day 5 hours gives "01d 05h" and
		// drops minutes and seconds.
		if(ct.day!=0) {
			return string.Format ("{0:D2}d {1:D2}h", ct.day, ct.hour);
		}else if(ct.hour!=0) {
			return string.Format ("{0:D2}h {1:D2}m", ct.hour, ct.min);
		}else if(ct.min!=0) {
			return string.Format ("{0:D2}m {1:D2}s", ct.min, ct.sec);
		}else {
			return string.Format ("{0:D2}s", ct.sec);
		}
	}

    /// <summary>
    ///  15:00처럼 분과 초로 표시하는 변환 메서드
    /// </summary>
    /// <param name="totalSec">총 초</param>
    /// <returns>분 : 초 형식의 스트링</returns>
    public static string convertSecToMSstr(int totalSec)
    {
        int min = totalSec / (int)MathHelper.minInSec;
        int sec = totalSec % (int)MathHelper.minInSec;
        // The minutes are not padded and may exceed 59, e.g. 3725 gives "62:05".
        return string.Format("{0}:{1:D2}", min, sec);
    }

    /// <summary>
    /// Encodes to utf8 encoding, and byte array encoding to base64.
    /// UTF8로 문자열을 저장하기 위해 Base64로 인코딩
    /// </summary>
    /// <returns>The encoding.</returns>
    /// <param name="EncodingText">Encoding text.</param>
    /// <param name="oEncoding">O encoding.</param>
    public static string Base64Encoding(string EncodingText, Encoding oEncoding = null)
    {
    	if (oEncoding == null) {
    		oEncoding = Encoding.UTF8;
    	}

        byte[] byt = oEncoding.GetBytes(EncodingText);

        return Convert.ToBase64String(byt);
    }

    /// <summary>
    /// UTF8로 인코딩된 문자열을 Base64로 인코딩하여 파일로 저장시, Base64를 UTF8로 Decoding.
    /// </summary>
    /// <returns>The decoding.</returns>
    /// <param name="DecodingText">The text.</param>
    /// <param name="oEncoding">O encoding.</param>
    public static string Base64Decoding(string DecodingText, Encoding oEncoding = null)
    {
    	if (oEncoding == null) {
    		oEncoding = Encoding.UTF8;
    	}

        var bytart = Convert.FromBase64String(DecodingText);

        return oEncoding.GetString(bytart);
    }

    public static byte[] Base64DecodingToBytes(string DecodingText)
    {
        var bytart = Convert.FromBase64String(DecodingText);
        return bytart;
    }

	/// <summary>
	/// Kind Unspecified is treated as local time by ToUniversalTime. The int cast overflows for
	/// dates after early 2038.
	/// </summary>
	public static int ToUnixTimestamp(System.DateTime value)
	{
		return (int)System.Math.Truncate((value.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds));
	}

	/// <summary>
	/// 1970년 1월 1일 이후로 지난 시간을 리턴.
	/// </summary>
	/// <returns>The timestamp.</returns>
	public static int UnixTimestamp() {
		return (int)System.Math.Truncate((System.DateTime.UtcNow.Subtract(new System.DateTime(1970,1,1)).TotalSeconds));
	}
}
