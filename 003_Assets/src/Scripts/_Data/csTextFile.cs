// Server replies and text documents, read line by line ("\r\n" or "\n" ends a line):
//   #<n> [args]	opens scene n; args are whitespace-separated integers, e.g. "#1 5 0".
//   @ [args]	inside a scene, opens the next record of a list (readNextScene moves to it).
//   any other line is a text line of the scene or record above it.
using UnityEngine;
using System;
using System.Globalization;
using System.Text;

public class csTextFile
{
	string[] lines = new string[0];
	char[] kinds;
	long[][] args;
	int head = -1;
	int cur = 0;

	public bool open(string path)
	{
		TextAsset ta = Resources.Load(path) as TextAsset;
		if(ta == null) return false;
		return parse(ta.text);
	}

	public bool parse(string text)
	{
		if(text == null) return false;
		text = text.Replace("\r\n", "\n");
		if(text.EndsWith("\n")) text = text.Substring(0, text.Length - 1);
		lines = text.Split('\n');
		kinds = new char[lines.Length];
		args = new long[lines.Length][];
		for(int i = 0; i < lines.Length; i++)
		{
			string s = lines[i];
			if(s.Length == 0 || (s[0] != '#' && s[0] != '@')) continue;
			string[] t = s.Substring(1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			long[] a = new long[t.Length];
			int n = 0;
			while(n < t.Length && long.TryParse(t[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out a[n])) n++;
			if(n < t.Length || (s[0] == '#' && n == 0)) continue;
			kinds[i] = s[0];
			args[i] = a;
		}
		head = -1;
		cur = 0;
		return true;
	}

	public bool readScene(int n)
	{
		for(int i = 0; i < lines.Length; i++)
		{
			if(kinds[i] == '#' && args[i][0] == n)
			{
				head = i;
				cur = i + 1;
				return true;
			}
		}
		return false;
	}

	public bool readNextScene()
	{
		for(int i = cur; i < lines.Length && kinds[i] != '#'; i++)
		{
			if(kinds[i] == '@')
			{
				head = i;
				cur = i + 1;
				return true;
			}
		}
		return false;
	}

	public long getLongArg(int i)
	{
		if(head < 0) return 0;
		if(kinds[head] == '#') i++;
		return (i < args[head].Length) ? args[head][i] : 0;
	}

	public int getIntArg(int i)
	{
		return (int)getLongArg(i);
	}

	public string readNextLine()
	{
		if(cur >= lines.Length || kinds[cur] != 0) return null;
		return lines[cur++];
	}

	public string readWholeSceneText()
	{
		int end = head + 1;
		while(end < lines.Length && kinds[end] == 0) end++;
		return string.Join("\n", lines, head + 1, end - head - 1);
	}

	public static string StringToBase64URLSafe(string str)
	{
		if(str == null) return string.Empty;
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(str)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}
}
