using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fetches the response header of a patch package on a worker thread and records its ContentLength.
/// </summary>
public class SizeTester
{
	private string _url;
	private string _patchName;
	/// <summary>
	/// Must be set by the caller before TestSize; when null the size is measured and then dropped.
	/// </summary>
	public Dictionary<string, double> updatePathDict;

	public SizeTester(string url, string oldVersion, string newVersion)
	{
		_patchName =  oldVersion+"_" + newVersion;
		_url = url + "/" + _patchName+"/patch.zip";
	}

	public void TestSize()
	{
		Thread thread=new Thread(TesSize_async);
		thread.Start();
	}

	void TesSize_async()
	{
		try
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_url));
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			// ContentLength is -1 when the server sends no length, and that is stored as is. It is
			// read before Close, which disposes the response.
			double fileSize = Convert.ToDouble(response.ContentLength);
			response.Close();
			if(updatePathDict != null)
			{
				// Locks on the dictionary itself; other threads reading it need the same lock.
				lock(updatePathDict)
				{
					updatePathDict[_patchName] = fileSize;
				}
			}
		}
		catch(Exception e)
		{
			// Failures are only logged; no entry is added for this patch.
			Debug.LogError(e.Message);
		}
	}
}
