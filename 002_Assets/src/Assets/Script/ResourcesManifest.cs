// Written for the missing ResourcesManifest class from its callers: lists what lies in each Resources folder, read from the "ResourcesManifest" text asset (one path a line).
using UnityEngine;
using System.Collections.Generic;

public class ResourcesManifest : MonoBehaviour
{
	public static ResourcesManifest Instance { get; private set; }

	private List<string> paths = new List<string>();
	public bool Ready { get; private set; }

	void Awake()
	{
		Instance = this;
		TextAsset manifest = Resources.Load("ResourcesManifest", typeof(TextAsset)) as TextAsset;
		if (manifest != null && manifest.text != null)
		{
			foreach (string line in manifest.text.Split('\n'))
			{
				string path = line.Trim();
				if (path.Length > 0)
				{
					paths.Add(path);
				}
			}
		}
		Ready = true;
	}

	public List<string> GetFolderContents(string folder)
	{
		List<string> names = new List<string>();
		foreach (string path in GetFolderContentsFullPath(folder, false))
		{
			names.Add(path.Substring(path.LastIndexOf('/') + 1));
		}
		return names;
	}

	public List<string> GetFolderContentsFullPath(string folder, bool includeSubfolders = true)
	{
		string prefix = folder.TrimEnd('/') + "/";
		List<string> results = new List<string>();
		foreach (string path in paths)
		{
			if (path.StartsWith(prefix) && (includeSubfolders || path.IndexOf('/', prefix.Length) < 0))
			{
				results.Add(path);
			}
		}
		return results;
	}
}
