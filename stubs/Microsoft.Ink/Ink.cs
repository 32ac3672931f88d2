// Stand-in for the Tablet PC SDK's Microsoft.Ink assembly, which is Windows-only and
// served by no registry. It holds only what torleLix.PictorialLoginCtrl calls: an Ink
// keeps its ink data as bytes, Save gives them back in the format asked for and Load
// restores what Save gave. It draws, captures and recognizes nothing.
namespace Microsoft.Ink
{
	using System;
	using System.Text;

	/// <summary>
	/// The formats that ink data can be saved in.
	/// </summary>
	public enum PersistenceFormat
	{
		/// <summary>
		/// The ink serialized format, as base64 text.
		/// </summary>
		Base64InkSerializedFormat = 1
	}

	/// <summary>
	/// A container of ink data.
	/// </summary>
	public class Ink
	{
		/// <summary>
		/// The ink data.
		/// </summary>
		private byte[] data = new byte[0];

		/// <summary>
		/// Saves the ink data in the given format.
		/// </summary>
		/// <param name="format">The format to save in.</param>
		/// <returns>The ink data, as base64 text bytes for <see cref="PersistenceFormat.Base64InkSerializedFormat"/>.</returns>
		public byte[] Save(PersistenceFormat format)
		{
			// This stub ignores the format; the real Ink saves in the format asked.
			return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
		}

		/// <summary>
		/// Loads ink data saved by <see cref="Save"/>.
		/// </summary>
		/// <param name="inkdata">The saved ink data (base64 text bytes).</param>
		public void Load(byte[] inkdata)
		{
			data = Convert.FromBase64String(Encoding.ASCII.GetString(inkdata));
		}
	}
}
