/*
 * Wraps HTTP calls to two API base addresses from Constants, and every call except the master GET
 * sends the stored access token as a Bearer header. Each method creates its own HttpClient,
 * appends the relative url to a base address and returns the response body as a string. When a
 * call fails, the exception is rethrown if Settings.WorksOffline is false; otherwise the caller
 * gets null or an empty string. The GET methods also swallow failures whenever the device reports
 * no connection.
 */
using RenneRio.Models;
using Plugin.LocalNotifications;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RenneRio.Helpers
{
	public class ServiceHelper
	{
		/// <summary>
		/// Posts JSON to the master API. A non-200 status throws. When the server cannot be reached it
		/// rethrows unless the app works offline, in which case it returns null.
		/// </summary>
		public static async Task<string> CmosMasterHttpPost(string url, string json)
		{
			try
			{
				var client = new HttpClient();
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue
					("Bearer", Settings.AccessToken);
				var content = new StringContent(json);
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await client.PostAsync(Constants.MasterApiAddress + url, content);
				if (response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					return await response.Content.ReadAsStringAsync();
				}
				else
				{
					// Any status other than 200 is the server's refusal, so the offline rule below
					// does not apply to it.
					throw new Exception();
				}
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
			{
				// HttpClient raises TaskCanceledException when a request times out, so this filter
				// catches timeouts as well as unreachable servers.
				if (Settings.WorksOffline == false)
				{

					throw;
				}
			}
			// This is reached only after a network failure with WorksOffline true, so callers must
			// handle null here rather than an empty string.
			return null;
		}
		/// <summary>
		/// Posts JSON to the base API. On any failure, including a non-200 status, it rethrows unless
		/// the app works offline, in which case it returns an empty string; an
		/// ArgumentOutOfRangeException is only logged and yields an empty string.
		/// </summary>
		public static async Task<string> CmosHttpPost(string url, string json)
		{
			try
			{
				var client = new HttpClient();
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue
					("Bearer", Settings.AccessToken); var content = new StringContent(json);
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await client.PostAsync(Constants.BaseApiAddress + url, content);
				if (response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					return await response.Content.ReadAsStringAsync();
				}
				else
				{
					// This falls into the general catch below, so a refused request with
					// WorksOffline true also returns an empty string.
					throw new Exception();
				}
			}
			catch (ArgumentOutOfRangeException ex)
			{
				Debug.WriteLine(ex.Message);
			}
			catch (Exception)
			{
				if (Settings.WorksOffline == false)
				{

					throw;
				}
			}
			return string.Empty;
		}
		public static async Task<string> CmosMasterHttpGet(string url)
		{
			try
			{
				// No Authorization header is set here, unlike the other calls.
				var client = new HttpClient();

				// GetStringAsync throws on any non-success status, so an error status takes the
				// same catch path as a network failure.
				return await client.GetStringAsync(Constants.MasterApiAddress + url);

			}
			catch (Exception )
			{
				// With no connection the failure is swallowed whatever WorksOffline says, and the
				// method returns an empty string; with a connection it is rethrown unless
				// WorksOffline is true.
				if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
				{
					if (Settings.WorksOffline == false)
					{
						throw;
					}
				}
			}
			return string.Empty;
		}
		public static async Task<string> CmosHttpGet(string url)
		{
			try
			{
				var client = new HttpClient();
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue
					("Bearer", Settings.AccessToken);
				var json = await client.GetStringAsync(Constants.BaseApiAddress + url);
				// Writes the whole response body to the debug output.
				Debug.Write(json);
				return json;
			}
			catch (Exception )
			{
				// This uses the same connectivity and offline rule as the master GET.
				if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
				{
					if (Settings.WorksOffline == false)
					{

						throw;
					}
				}
			}
			return string.Empty;
		}

		public static async Task<string> ProductGet(string url)
		{
			string json = null;
			try
			{
				var client = new HttpClient();
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue
					("Bearer", Settings.AccessToken);

				var response = await client.GetAsync(Constants.BaseApiAddress + url);
				// Only a 404 returns null; any other status, errors included, returns its body
				// text.
				if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
				{
					Debug.Write(json);

					json = await response.Content.ReadAsStringAsync();
					return json;
				}
				return json;
			}
			catch (Exception )
			{
				if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
				{
					if (Settings.WorksOffline == false)
					{

						throw;
					}
				}
			}
			// A caller can therefore get the body, null for a 404, or an empty string for a
			// swallowed failure.
			return string.Empty;
		}
		public static async Task<string> CmosFileHttp(string url, List<MediaFile> _mediaFileList = null, List<byte[]> _byteArrayList = null)
		{
			try
			{
				MultipartFormDataContent content = new MultipartFormDataContent();


				// Both lists are optional, and every item becomes a part named "files"; with
				// neither list the request carries an empty multipart body.
				if (_mediaFileList != null)
				{
					foreach (var _mediaFile in _mediaFileList)
					{
						// The file name sent is the MediaFile path wrapped in literal quote
						// characters.
						content.Add(new StreamContent(_mediaFile.GetStream()), "files", "\"" + _mediaFile.Path + "\"");
					}
				}
				if (_byteArrayList != null)
				{
					foreach (var _byteArray in _byteArrayList)
					{
						// Every byte array is sent under the same fixed file name.
						content.Add(new ByteArrayContent(_byteArray), "files", "\"" + "offlineImage.jpg" + "\"");
					}
				}

				var httpClient = new HttpClient();

				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue
					("Bearer", Settings.AccessToken);


				string uploadAddress = Constants.BaseApiAddress + url;
				var httpResponseMessage = await httpClient.PostAsync(uploadAddress, content);

				// The status code is not checked, so an error response body is returned like a
				// success.
				return await httpResponseMessage.Content.ReadAsStringAsync();
			}
			catch (Exception)
			{
				// This also catches failures that happen while opening a media stream, since
				// GetStream is called inside the try block.
				if (Settings.WorksOffline == false)
				{

					throw;
				}
			}
			return string.Empty;

		}
	}
}
