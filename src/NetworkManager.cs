// Protocol with the game server (BTBuildHelper.gameServerUrl), one HTTP POST per packet:
//   request      {"code":"lounge","data":{...fields of ToS_lounge...}} (RequestPacketFrame; code = class name less "ToS_").
//                A ToS_UBase carries the logged-in user's "userId" and "accessToken" in data. Once log-in has given an
//                hmac key, header "hmac" = base64(HMAC-SHA256(key, request body bytes)).
//   reply, ok    the ToC_<code> object itself, e.g. {"maxStage":3,...}. A ToC_UBase also carries the user's userCoin,
//                userRuby, userHeart, userHeartCoolTime, userinfHeartTime (remaining seconds), userGachaTicket and
//                userCoinGachaTicket, copied into GlobalDataManager.UserData.
//   reply, error {"errCode":20001,"errMsg":"...","errMsgEx":"..."} (ToC_Error), any HTTP status.
// Failures reach onRequestError: no reply within timeout -> timeout; error object -> serverError (errorData = reply
// text); HTTP failure otherwise -> wwwError (errorData = its message); unreadable reply -> packetParsingError.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

public class NetworkManager : Singleton<NetworkManager>
{
	public enum ErrorReason { timeout, packetParsingError, serverError, unknown, wwwError }

	public delegate void RequestErrorHandler(ToS_Base req, ErrorReason reason, object errorData, Action<ToC_Base> callback);

	public event RequestErrorHandler onRequestError;

	public byte[] hmac;
	public float timeout = 15f;

	Dictionary<string, Texture2D> imgCache = new Dictionary<string, Texture2D>();

	public void sendPacket(ToS_Base packet, Action<ToC_Base> callback = null, params object[] args)
	{
		StartCoroutine(send(packet, callback));
	}

	IEnumerator send(ToS_Base packet, Action<ToC_Base> callback)
	{
		string code = packet.GetType().Name.Substring(4);
		ToS_UBase ubase = packet as ToS_UBase;
		if (ubase != null)
		{
			ubase.userId = GlobalDataManager.UserData.userID;
			ubase.accessToken = GlobalDataManager.UserData.accessToken;
		}
		RequestPacketFrame frame = new RequestPacketFrame();
		frame.code = code;
		frame.data = packet;
		byte[] body = Encoding.UTF8.GetBytes(JsonWriter.Serialize(frame));
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		if (hmac != null)
			headers["hmac"] = Convert.ToBase64String(HMACSHA256.HashData(hmac, body));

		WWW www = new WWW(BTBuildHelper.gameServerUrl, body, headers);
		float until = Time.realtimeSinceStartup + timeout;
		while (!www.isDone)
		{
			if (Time.realtimeSinceStartup > until)
			{
				fail(packet, ErrorReason.timeout, null, callback);
				yield break;
			}
			yield return null;
		}
		string text = www.text;
		string wwwError = www.error;

		ToC_Base reply = null;
		try
		{
			if (JsonReader.Deserialize<Dictionary<string, object>>(text).ContainsKey("errCode"))
			{
				fail(packet, ErrorReason.serverError, text, callback);
				yield break;
			}
			if (string.IsNullOrEmpty(wwwError))
				reply = JsonReader.Deserialize(text, Type.GetType("ToC_" + code)) as ToC_Base;
		}
		catch (Exception)
		{
		}
		if (reply == null)
		{
			if (string.IsNullOrEmpty(wwwError))
				fail(packet, ErrorReason.packetParsingError, text, callback);
			else
				fail(packet, ErrorReason.wwwError, wwwError, callback);
			yield break;
		}

		ToC_UBase user = reply as ToC_UBase;
		if (user != null)
		{
			UserData data = GlobalDataManager.UserData;
			data.userCoin = user.userCoin;
			data.userRuby = user.userRuby;
			data.userHeart = user.userHeart;
			data.userHeartCoolTime = user.userHeartCoolTime;
			data.userinfHeartTime = user.userinfHeartTime;
			data.userGachaTicket = user.userGachaTicket;
			data.userCoinGachaTicket = user.userCoinGachaTicket;
			data.packetUpdTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
		if (callback != null)
			callback(reply);
	}

	void fail(ToS_Base packet, ErrorReason reason, object errorData, Action<ToC_Base> callback)
	{
		Debug.Log(string.Format("packet {0} failed: {1} {2}", packet.GetType().Name, reason, errorData));
		if (onRequestError != null)
			onRequestError(packet, reason, errorData, callback);
	}

	/// <summary>
	/// Shows the image at url on target once downloaded; with cache, later calls for the same url reuse it.
	/// </summary>
	public void sendDownloadImg(string url, UI2DSprite target, bool cache)
	{
		sendDownloadImg(url, (Texture2D tex) =>
		{
			if (cache)
				imgCache[url] = tex;
			if (target != null)
				target.sprite2D = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		});
	}

	public void sendDownloadImg(string url, Action<Texture2D> callback)
	{
		Texture2D cached;
		if (imgCache.TryGetValue(url, out cached))
			callback(cached);
		else
			StartCoroutine(Coroutines.TinyWWW.getBytes(url, (int)timeout, (status, bytes) =>
			{
				if (status != 0)
					return;
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				callback(tex);
			}));
	}
}
