/*
 * Uploads a byte array as an XML file to ScriptUrl under a short random upper-case name, waits
 * five seconds, reads the file back from FileUrl plus that name, and reports success through the
 * callback.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace GarneRa.utility
{
	public class FileUploader : MonoBehaviour
	{
		#region properties
		public string ScriptUrl;
		public string FileUrl;
		/// <summary>
		/// Only the latest callback is kept, so overlapping uploads all report to the most recent
		/// caller.
		/// </summary>
		System.Action<bool> m_successCallback;
		#endregion
		#region Interface

		#region Public Methods
		public void StartUpload(byte[] _data,  System.Action<bool> _successCallback)
		{
			m_successCallback = _successCallback;
			StartCoroutine(UploadFile(_data));
		}
		#endregion
		#region  Helper Methods

		IEnumerator UploadFile(byte[] _data)
		{
			string fileName = Path.GetRandomFileName();
			// Path.GetRandomFileName returns eight random characters before the dot, so these six
			// are random letters and digits.
			fileName = fileName.Substring(0, 6);
			fileName = fileName.ToUpper();

			WWWForm form = new WWWForm();
			form.AddField("action", "level upload");
			form.AddField("file", "file");
			form.AddBinaryData("file", _data, fileName, "text/xml");
			WWW upload = new WWW(ScriptUrl, form);
			yield return upload;
			if (upload.error != null)
			{
				print(upload.error);
				m_successCallback(false);
			}
			else
			{
				// An upload that returns no error but is not complete ends without calling the
				// callback.
				if (upload.uploadProgress >= 1f && upload.isDone)
				{
					yield return new WaitForSeconds(5);
					WWW readBack = new WWW(FileUrl + fileName);
					yield return readBack;
					if (readBack.error != null)
					{
						print(readBack.error);
						m_successCallback(false);
					}
					else
					{
						// Any non-empty read-back counts as success; the <level> check only
						// changes the log message.
						if (!string.IsNullOrEmpty(readBack.text))
						{
							if (readBack.text.Contains("<level>") || readBack.text.Contains("</level>"))
							{
								print("Finished Uploading Level " + fileName);
							}
							else
							{
								print("Level File " + fileName + " is Invalid");
							}
							m_successCallback(true);
						}
						else
						{
							print("Level File " + fileName + " is Empty");
							m_successCallback(false);
						}
					}
				}
			}
		}
		#endregion
		#endregion

	}
}
