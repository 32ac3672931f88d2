using XML = System.Xml.Serialization;

namespace torleLix.PictorialLoginCtrl
{
	using System;
	using System.IO;	
	using Microsoft.Ink;
	using Convert = System.Convert;


	/// <summary>
	/// This class implements the user accounts with signature and pictorial password.
	/// </summary>
	public class User
	{
		/// <summary>
		/// The user name.
		/// </summary>
		[XML.XmlAttribute("UserName")] public string username;

		/// <summary>
		/// The user signature (internal representation)
		/// </summary>
		private Ink			_signature = null;
		[XML.XmlArray("PictPasses")] public PictPass[] passes;

		/// <summary>
		/// The user signature (base64-encoded representation)
		/// (I can't serialize in XML non-primitive values)
		/// </summary>
		[XML.XmlAttribute("Signature")]
		public string SignatureData
		{
			get
			{
				// _signature must be set first, because the getter dereferences it with no check.
				byte[] sig = _signature.Save(PersistenceFormat.Base64InkSerializedFormat);
				// The ink bytes are base64-encoded again here, so the setter must decode exactly
				// once to hand Load what Save returned.
				return Convert.ToBase64String(sig);
			}
			set
			{
				// Each set replaces the signature with a new Ink rather than loading into the old
				// one.
				_signature = new Ink();
				
				_signature.Load(Convert.FromBase64String(value));
			}
		}
		/// <summary>
		/// This is kept out of the XML, so the signature travels only through SignatureData.
		/// </summary>
		[XML.XmlIgnore]
		public Ink	Signature
		{
			get {return _signature;}
			set {_signature = value;}
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		public User()
		{
		}

		/// <summary>
		/// Serializes a user object to XML file.
		/// </summary>
		/// <param name="xmlfile">The file to write the users to.</param>
		/// <param name="append">True if the user should be appended to the file, false if the file should be rewritten.</param>
		public void ToXML(string xmlfile, bool append)
		{
			if( !append ) ToXML(new User[]{this}, xmlfile);
			else {
				// Appending reads the whole file, adds this user at the end and rewrites
				// everything. Any read failure gives null, not only a missing file, and the file
				// is then rewritten with this user alone.
				User[] old = FromXML(xmlfile);
				User[] users;
				if( old == null ) {
					users = new User[]{this};
				}
				else {
					System.Collections.ArrayList ul = new System.Collections.ArrayList(old.Length + 1);
					foreach(User x in old) ul.Add(x);
           			ul.Add(this);

					users = (User[])ul.ToArray(typeof(User));
				}
					
				User.ToXML(users, xmlfile);
			}
		}

		/// <summary>
		/// Serializes an array of <see cref="User"/> objects to an XML file.
		/// </summary>
		/// <param name="users">The users array.</param>
		/// <param name="xmlfile">The file to write to.</param>
		public static void ToXML(User[] users, string xmlfile)
		{
			XML.XmlSerializer x = new XML.XmlSerializer(typeof(User[]));
			TextWriter writer = new StreamWriter(xmlfile);
			x.Serialize(writer, users);
			writer.Close();
		}

		/// <summary>
		/// Constructs an array of <see cref="User"/> objects from an XML file.
		/// </summary>
		/// <param name="xmlfile">The file containing the users.</param>
		/// <returns>The users on the file.</returns>
		public static User[] FromXML(string xmlfile)
		{
			User[] u = null;
			XML.XmlSerializer x = new XML.XmlSerializer(typeof(User[]));
			try {
				// A missing file throws here and ends as a null result, and so does malformed XML.
				FileStream reader = new FileStream(xmlfile, FileMode.Open);
				u = (User[])x.Deserialize(reader);
				reader.Close();
			} catch {}
			return u;
		}

	}


	/// <summary>
	/// This class implements a picture.
	/// </summary>
	public class Picture  
	{
		/// <summary>
		/// The pictures's id.
		/// </summary>
		[XML.XmlAttribute("PictId")] public int pictid;

		/// <summary>
		/// The picture's path (for XML serialization only).
		/// </summary>
		private string pictpath;

		/// <summary>
		/// The picture itself.
		/// </summary>
		private System.Drawing.Image _image;

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		public Picture()
		{
			_image = null;
		}

		/// <summary>
		/// The picture's path (for XML serialization only) - loads the picture at the same time.
		/// </summary>
		[XML.XmlAttribute("PictPath")]
		public string PictPath
		{
			get
			{
				return pictpath;
			}
			set
			{
				pictpath = value;
				// Only the first path set loads an image. A later path changes the text but keeps
				// the old image. Image.FromFile keeps the file open while the image lives.
				if( _image == null )
					_image = System.Drawing.Image.FromFile(pictpath);
			}
		}
		[XML.XmlIgnore]
		public string PictInfo
		{
			get
			{
				try {
					MemoryStream ms = new MemoryStream();
					// Saving in RawFormat keeps the picture's own encoding, so a PNG stays a PNG.
					_image.Save(ms, _image.RawFormat);
					byte[] img = ms.ToArray();
					string simg = Convert.ToBase64String(img);
					ms.Close();
					return simg;
				} catch {
					return "INVALID";
				}
			}
			set
			{
				byte[] img = Convert.FromBase64String(value);
				MemoryStream ms = new MemoryStream(img);
				_image = System.Drawing.Image.FromStream(ms);
				// ms stays open: the image reads from it for as long as it lives.
			}
		}
		[XML.XmlIgnore]
		public System.Drawing.Image Image
		{
			get {return _image;}
			set {_image = value;}
		}

		/// <summary>
		/// Serializes a picture object to XML file.
		/// </summary>
		/// <param name="xmlfile">The file to write the picture to.</param>
		/// <param name="append">True if the picture should be appended to the file, false if the file should be rewritten.</param>
		public void ToXML(string xmlfile, bool append)
		{
			if( !append ) ToXML(new Picture[]{this}, xmlfile);
			else {
				// If this read throws, nothing is written and the file keeps its contents.
				Picture[] old = FromXML(xmlfile);
				Picture[] picts;
				if( old == null ) {
					picts = new Picture[]{this};
				}
				else {
					System.Collections.ArrayList pl = new System.Collections.ArrayList(old.Length + 1);
					foreach(Picture x in old) pl.Add(x);
           			pl.Add(this);

					picts = (Picture[])pl.ToArray(typeof(Picture));
				}
					
				Picture.ToXML(picts, xmlfile);
			}
		}

		/// <summary>
		/// Serializes an array of <see cref="Picture"/> objects to an XML file.
		/// </summary>
		/// <param name="picts">The picture array.</param>
		/// <param name="xmlfile">The file to write to.</param>
		public static void ToXML(Picture[] picts, string xmlfile)
		{
			XML.XmlSerializer x = new XML.XmlSerializer(typeof(Picture[]));
			TextWriter writer = new StreamWriter(xmlfile);
			x.Serialize(writer, picts);
			writer.Close();
		}
		
		/// <summary>
		/// Constructs an array of <see cref="Picture"/> objects from an XML file.
		/// </summary>
		/// <param name="xmlfile">The file containing the pictures.</param>
		/// <returns>The picture on the file.</returns>
		public static Picture[] FromXML(string xmlfile)
		{
			Picture[] p = null;
			XML.XmlSerializer x = new XML.XmlSerializer(typeof(Picture[]));
			try {
				FileStream reader = new FileStream(xmlfile, FileMode.Open);
				// Reading back sets PictPath for each entry, which loads its file. A missing file
				// fails inside Deserialize, which wraps the failure in InvalidOperationException,
				// so it gets past this catch.
				p = (Picture[])x.Deserialize(reader);
				reader.Close();
			} catch(IOException) {}
			return p;
		}
	}

	/// <summary>
	/// This class implements a pictorial password.
	/// </summary>
	public class PictPass
	{
		/// <summary>
		/// The id of the picture used in this pictorial password.
		/// </summary>
		[XML.XmlAttribute("PictId")] public int pictid;

		/// <summary>
		/// The sequence of spots in the picture.
		/// </summary>
		[XML.XmlArray("SpotSequence")] public PassSpot[] spots;

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		public PictPass()
		{
		}

		/// <summary>
		/// Attempts to match two pictorial passwords.
		/// </summary>
		/// <param name="pass1">The template pictorial password.</param>
		/// <param name="pass2">The current pictorial password.</param>
		/// <returns>100 if the passwords are similar enough, 0 otherwise.</returns>
		public static int Verify(PictPass pass1, PictPass pass2)
		{
			/////////////////////////////////////////////////////////////
			// First verify for sanity...
			/////////////////////////////////////////////////////////////
			if( pass1.pictid != pass2.pictid ) return 0;
			// Spots are compared by position in the sequence, so their order counts. Two empty
			// sequences on the same picture pass.
			if( pass1.spots.Length != pass2.spots.Length ) return 0;

			// Then verify spot-by-spot
			for(int i=0; i<pass1.spots.Length; i++) {
				// A spot covers pt ± dx by pt ± dy, truncated to ints: pt (50,50) with dx 10 gives
				// (40,40) sized 20 by 20.
				System.Drawing.Rectangle r1 = new System.Drawing.Rectangle(
					new System.Drawing.Point(
						(int)(pass1.spots[i].pt.X - pass1.spots[i].dx),
						(int)(pass1.spots[i].pt.Y - pass1.spots[i].dy)
					),
					new System.Drawing.Size(
						(int)(2*pass1.spots[i].dx),
						(int)(2*pass1.spots[i].dy)
					)
				);
				// Debug output appears only in builds with DEBUG defined.
				System.Diagnostics.Debug.WriteLine(
					"Template: " +
					"Spot " + i.ToString() +
					" Pos=(" + 
						pass1.spots[i].pt.X.ToString() +
						"," +
						pass1.spots[i].pt.Y.ToString() +
					") Shift=(" +
						pass1.spots[i].dx.ToString() +
						", " +
						pass1.spots[i].dy.ToString() +
					") Area=" + (4*pass1.spots[i].dx*pass1.spots[i].dy).ToString()
				);

				////////////////////////////////////////////////////
				// Verifies for extremely small spots
				////////////////////////////////////////////////////
				if(
					pass2.spots[i].dx <= 2 || pass2.spots[i].dy <= 2
				) {
					// A dx or dy of 2 or less in the attempt sets both to 13. This is written back
					// into pass2, so the caller's object changes. The template is never widened.
					pass2.spots[i].dx = 13.0F;
					pass2.spots[i].dy = 13.0F;
				}

				System.Drawing.Rectangle r2 = new System.Drawing.Rectangle(
					new System.Drawing.Point(
						(int)(pass2.spots[i].pt.X - pass2.spots[i].dx),
						(int)(pass2.spots[i].pt.Y - pass2.spots[i].dy)
					),
					new System.Drawing.Size(
						(int)(2*pass2.spots[i].dx),
						(int)(2*pass2.spots[i].dy)
					)
				);
				System.Diagnostics.Debug.WriteLine(
					"Current: " +
					"Spot " + i.ToString() +
					" Pos=(" + 
						pass2.spots[i].pt.X.ToString() +
						"," +
						pass2.spots[i].pt.Y.ToString() +
					") Shift=(" +
						pass2.spots[i].dx.ToString() +
						", " +
						pass2.spots[i].dy.ToString() +
					") Area=" + (4*pass2.spots[i].dx*pass2.spots[i].dy).ToString()
				);

				// Rectangle is a struct, so Intersect changes the copy and leaves r1 as it was. No
				// overlap gives an empty rectangle of area 0.
				System.Drawing.Rectangle r = r1;
				r.Intersect(r2);
				int intarea = r.Width*r.Height;
				System.Diagnostics.Debug.WriteLine("Spot " + i.ToString() + " Intersection Area=" + intarea.ToString());
				// The overlap must cover at least half the template's area, and the attempt's area
				// must be at most 1.8 times the overlap. For a 20 by 20 spot moved by (2,1), the
				// overlap is 18 by 19 = 342; 342 ≥ 200 and 615.6 ≥ 400, so it passes.
				if(
					(intarea < 0.5*(4*pass1.spots[i].dx*pass1.spots[i].dy)) ||
					((1.8*intarea) < (4*pass2.spots[i].dx*pass2.spots[i].dy))
				) {
					System.Diagnostics.Debug.Indent();
					System.Diagnostics.Debug.WriteLine("Invalid");
					System.Diagnostics.Debug.Unindent();
					// One failing spot refuses the whole password.
					return 0;
				}
			}
			
			// I hope so...
			return 100;
		}

		/// <summary>
		/// Serializes a pictorial password object to XML file.
		/// </summary>
		/// <param name="xmlfile">The file to write the pictorial password to.</param>
		/// <param name="append">True if the pictorial password should be appended to the file, false if the file should be rewritten.</param>
		public void ToXML(string xmlfile, bool append)
		{
			if( !append ) ToXML(new PictPass[]{this}, xmlfile);
			else {
				// This reads, appends this password and rewrites. Any read failure gives null, and
				// the file is then rewritten with this password alone.
				PictPass[] old = FromXML(xmlfile);
				PictPass[] passes;
				if( old == null ) {
					passes = new PictPass[]{this};
				}
				else {
					System.Collections.ArrayList pl = new System.Collections.ArrayList(old.Length + 1);
					foreach(PictPass x in old) pl.Add(x);
           			pl.Add(this);

					passes = (PictPass[])pl.ToArray(typeof(PictPass));
				}
					
				PictPass.ToXML(passes, xmlfile);
			}
		}
		
		/// <summary>
		/// Serializes an array of <see cref="PictPass"/> objects to an XML file.
		/// </summary>
		/// <param name="passes">The pictorial password array.</param>
		/// <param name="xmlfile">The file to write to.</param>
		public static void ToXML(PictPass[] passes, string xmlfile)
		{
			XML.XmlSerializer x = new XML.XmlSerializer(typeof(PictPass[]));
			TextWriter writer = new StreamWriter(xmlfile);
			x.Serialize(writer, passes);
			writer.Close();
		}

		/// <summary>
		/// Constructs an array of <see cref="PictPass"/> objects from an XML file.
		/// </summary>
		/// <param name="xmlfile">The file containing the passwords.</param>
		/// <returns>The passwords on the file.</returns>
		public static PictPass[] FromXML(string xmlfile)
		{
			PictPass[] p = null;
			XML.XmlSerializer x = new XML.XmlSerializer(typeof(PictPass[]));
			try {
				FileStream reader = new FileStream(xmlfile, FileMode.Open);
				p = (PictPass[])x.Deserialize(reader);
				reader.Close();
			} catch {}
			return p;
		}
	}

	/// <summary>
	/// This class implements a spot on the picture.
	/// </summary>
	public class PassSpot
	{
		/// <summary>
		/// The chosen point.
		/// </summary>
		[XML.XmlElement("CenterPt")] public System.Drawing.Point pt;
		/// <summary>
		/// The tolerance in the horizontal direction.
		/// </summary>
		[XML.XmlElement("XExtend")] public float dx;
		/// <summary>
		/// The tolerance in the vertical direction.
		/// </summary>
		[XML.XmlElement("YExtend")] public float dy;

		/// <summary>
		/// Serialization constructor
		/// </summary>
		public PassSpot()
		{
		}
	}
}
