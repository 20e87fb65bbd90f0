using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Bridaro.Common
{
	/// <summary>
	/// A class containing a bunch of useful static methods.
	/// </summary>
	public static class Utility 
	{
		/// <summary>
		/// Returns a direct child object with the given name, or null if no object exists.
		/// </summary>
		public static GameObject FindChildObject(this GameObject parent, string name) 
		{
			return FindChildObject(parent, name, false);
		}
		
		/// <summary>
		/// With searchChildren true the search is depth-first: each direct child is tested, then
		/// its whole subtree, before the next sibling, so a deeper match under an earlier child
		/// wins over a direct child further along.
		/// </summary>
		public static GameObject FindChildObject(this GameObject parent, string name, bool searchChildren) 
		{
			if (parent == null)
				return null;
			
			// Iterate through the direct child objects of the parent
			for (int c = 0; c < parent.transform.GetChildCount(); ++c) {
				GameObject child = parent.transform.GetChild(c).gameObject;
				if (child.name == name)
					return child;

				// If desired, search all of the children of the child as well
				if (searchChildren) {
					GameObject target = FindChildObject(child, name, searchChildren);
					if (target != null)
						return target;
				}
			}

			return null;
		}

		/// <summary>
		/// Saves the given data out to a file with the given name.
		/// </summary>
		/// <param name="filename">The filename to save the file as.</param>
		/// <param name="data">The data to write to the file.</param>
		public static void WriteDataFile(string filename, string data) {
			// The path is joined with a backslash separator, and File.CreateText overwrites any
			// existing file of the same name.
			string fullPath = Constants.WriteablePath + "\\" + filename;

			Logger.LogMessage("Writing data to " + fullPath, Logger.LogType.Info);
			using (StreamWriter writer = File.CreateText(fullPath)) {
				writer.Write(data);
			}
		}

		/// <summary>
		/// Returns the name a given variable.
		/// </summary>
		/// <param name="expr">For example, GetVariableName(() => AnInt)</param>
		public static string GetVariableName<T>(Expression<Func<T>> expr) 
		{ 
   			var body = (MemberExpression)expr.Body; 
   			return body.Member.Name; 
		}

		/// <summary>
		/// Returns the SHA256 hash of the given string as a string.
		/// </summary>
		/// <param name="data">The string to hash.</param>
		public static string GetSHA256Hash(string data) 
		{
			SHA256 sha256 = new SHA256CryptoServiceProvider();
			// Encoding.Default depends on the machine's code page, so the same text can hash
			// differently on different systems.
			byte[] bytes = Encoding.Default.GetBytes(data);
			byte[] hash = sha256.ComputeHash(bytes);

			string result = string.Empty;
			// Each byte becomes two lowercase hex digits, so the 32-byte hash always yields a
			// 64-character string.
			foreach (var b in hash)
				result += String.Format("{0:x2}", b);

			return result;
		}

		/// <summary>
		/// The tag is the name with spaces turned to underscores plus a hash of name and cell, e.g.
		/// "Old Tower" at (3, 7) hashes "Old_Towerx3y7" and returns "Old_Tower_" followed by 64 hex
		/// digits.
		/// </summary>
		public static string GenerateTag(string name, Map.Cell cellPosition)
		{
			if (cellPosition == null) {
				Logger.LogMessage("Cannot generate tag because CellPosition is null.", Logger.LogType.Warning);
				return "NO_TAG";
			}

			name = name.Replace(' ', '_');

			string hashableData = name + "x" + cellPosition.x + "y" + cellPosition.y;
			return name + "_" + Utility.GetSHA256Hash(hashableData);
		}

		/// <summary>
		/// Returns the Renderer components tagged as MainEntityMaterial.
		/// </summary>
		/// <param name="go">The GameObject itself or its parent.</param>
		public static List<Renderer> GetPrimaryRenderer(GameObject go)
		{
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
			List<Renderer> result = new List<Renderer>();
			foreach (Renderer r in renderers) {
				if (r.gameObject.CompareTag("MainEntityMaterial"))
					result.Add(r);
			}

			return result;
		}
	}
}
