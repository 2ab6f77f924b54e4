/*
 * Uploads the project configuration as a profile from a State node. StartUpload moves the node
 * under the root control node, opens a GhostServerProtocol to the configured profile exchange
 * server, serializes BuildProfile's result with protobuf, passes it through
 * EncryptedFile.EncryptBytes and sends it as an UploadProfileCommand under a generated id.
 * HandleMessage turns connection events into status text, HandleResponse reports the upload
 * result, and DrawStatus shows the text on screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.Configuration;
using App.Core;
using AppConfig;
using Achievements;
using Http;
using Networking;

/// <summary>Uploads the local project configuration as a profile to the profile exchange server</summary>
public class DevProfileUpload : State
{
	public DevProfileUpload ()
	{
	}

	public override void StartUpload ()
	{
		base.StartUpload ();

		// attach to the root node
		if (Parent != ControlNode.GetRoot())
		{
			Parent.DetachNode (this);
			((ControlNode)ControlNode.GetRoot()).AttachNode(this);
		}

		string profileServer = State.Get<MagicApplication>().ProfileExchangeServer;
		// Without a configured server only a hint is shown and no connection is made.
		if (profileServer == null)
		{
			status = "Overload MagicApplication.ProfileExchangeServer to enable this feature";
			return;
		}

		var listener = new HttpConnection (this);
		conn = new GhostServerProtocol (listener, profileServer, 0, false);
		conn.Open (false);
		status = "Uploading Profile...";

		int ms = DateTime.Now.Millisecond;
		// Millisecond % 999 falls in 0-998, so user "dev" at millisecond 456 gets "dev456". Ids
		// can repeat, which the ERROR_WRONGARGUMENTS message below mentions.
		id = Environment.UserName + (ms % 999);

        System.IO.MemoryStream ms2 = new System.IO.MemoryStream ();
		try
		{
			ProtoBuf.Serializer.Serialize<ProfileData> (ms2, BuildProfile());
			// GetBuffer can be longer than the data written, so only Length bytes are copied.
			byte[] array = new byte[ms2.Length];
            Array.Copy(ms2.GetBuffer(), array, ms2.Length);
			((ProtocolBase)conn).SendCommand (new UploadProfileCommand (this, id, EncryptedFile.EncryptBytes (array)));
		}
		finally
		{
			if (ms2 != null)
			{
				((IDisposable)ms2).Dispose ();
			}
		}
	}

	public override void HandleMessage (object message, ref bool handled)
	{
		base.HandleMessage (message, ref handled);

		Global.LogObject (message);
		if (message is ConnectionFailedEvent) // connection error
		{
			status = "Could not establish a connection to the server.";
		}
		else if (message is ConnectionClosedEvent) // closed by peer
		{
			status = "Connection closed.";
		}
		else if (message is ConnectionErrorEvent) // unknown msg error
		{
			status = "Connection error.";
		}
		else if (message is ConnectionOpenedEvent) // opened connection
		{
		}
	}

	public override void DrawStatus ()
	{
		base.DrawStatus ();
		UnityEngine.GUI.Label (new Rect (0.0f, 0.0f, 300.0f, 50.0f), status);
	}

	public override void HandleResponse (object response)
	{
		base.HandleResponse (response);

		UploadProfileCommand answer = response as UploadProfileCommand;
		if (answer != null)
		{
			if (answer.HasError ())
			{
				// This code is reported as a possible id clash; any other error only shows code
				// and message.
				if (answer.GetErrorCode () == ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS)
				{
					status = "Upload failed, the randomized ID " + id + " might be in use, try again.  Details: " + answer.GetErrorCode () + " " + answer.GetMessage ();
				}
				else
				{
					status = "Upload failed, Details: " + answer.GetErrorCode () + " " + answer.GetMessage ();
				}

				Global.LogError (status, null);
			}
			else
			{
				Global.LogInfo ("Upload finished, ID=" + id, null);
				AssetLoader.C ();
			}
		}
	}

	public ProfileData BuildProfile ()
	{
		// Saves the current settings first so the files listed below reflect them.
		ProjectConfig.Save ((XmlSection)Global.DialogSettings ());

		List<string> config_names = new List<string> ();
		List<byte[]> config_datas = new List<byte[]> ();

		foreach (var fname in Global.ListDirectoryEntries ("ProjectOptions", false))
		{
            if (!fname.EndsWith(".protobuf.bytes"))
                continue;

            byte[] fdata = Global.ReadFileBytes(new System.IO.FileInfo(fname));

			// Maps "ProjectOptions/a.protobuf.bytes" to
			// "Assets/Resources/__CONFIG_PROJECT__/a.protobuf.bytes"; names without that exact
			// prefix stay unchanged.
			config_names.Add (fname.Replace("ProjectOptions/", "Assets/Resources/__CONFIG_PROJECT__/"));
			config_datas.Add (fdata);
		}

		// The name and data lists are parallel: entry i of each describes one file.
		return new ProfileData
        {
            abe = config_names,
            abF = config_datas
        };
	}


	private GhostServerProtocol conn;
	private string status;
    private string id;
}
