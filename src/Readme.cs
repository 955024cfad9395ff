using System;
using UnityEngine;

/// <summary>
/// Data asset holding "Readme" notes shown upon import or update.
/// </summary>
public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	public Section[] sections;
	public bool loadedLayout;

	[Serializable]
	public class Section
	{
		/// <summary>
		/// Each section has a heading and body text, plus optional link text and target.
		/// </summary>
		public string heading, text, linkText, url;
	}
}
