/*
 * Tests of the user, picture and pictorial password models and of PictPass.Verify. Each test gets
 * its own fresh temporary directory from the constructor, and Dispose deletes it. Pass builds
 * passwords from flat groups of four numbers, and Png writes blank PNG files that pictures can
 * point at. The tests expect XML files to be appended to or replaced, to be read back in the order
 * written, and Verify to return 100 or 0.
 */
namespace torleLix.PictorialLoginCtrl
{
	using System;
	using System.IO;
	using System.Text;
	using Microsoft.Ink;
	using Xunit;

	/// <summary>
	/// Tests of the user registration model: each job, then the rules of PictPass.Verify.
	/// </summary>
	public class UserRegModelTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public UserRegModelTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			// The recursive delete also removes every XML and PNG file the test wrote.
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// A pictorial password on picture <paramref name="pictid"/>: x, y, dx, dy for each spot.
		/// </summary>
		private static PictPass Pass(int pictid, params int[] s)
		{
			PictPass p = new PictPass();
			p.pictid = pictid;
			// Only whole groups of four become spots: 8 numbers give 2 spots, and Pass(3) with no
			// numbers gives a password with zero spots.
			p.spots = new PassSpot[s.Length / 4];
			for(int i=0; i<p.spots.Length; i++) {
				p.spots[i] = new PassSpot();
				p.spots[i].pt = new System.Drawing.Point(s[4*i], s[4*i+1]);
				p.spots[i].dx = s[4*i+2];
				p.spots[i].dy = s[4*i+3];
			}
			return p;
		}

		private string Png(int width, int height)
		{
			string path = Path.Combine(dir, Guid.NewGuid() + ".png");
			using( System.Drawing.Bitmap b = new System.Drawing.Bitmap(width, height) ) {
				b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
			return path;
		}

		[Fact]
		public void UsersComeBackFromXML()
		{
			string file = Path.Combine(dir, "users.xml");
			User u = new User();
			u.username = "alice";
			u.Signature = new Ink();
			string ink = Convert.ToBase64String(new byte[]{1, 2, 3});
			u.Signature.Load(Encoding.ASCII.GetBytes(ink));
			u.passes = new PictPass[]{Pass(7, 10, 20, 5, 6)};
			u.ToXML(file, true);
			User v = new User();
			v.username = "bob";
			// Bob gets his signature only by copying Alice's SignatureData, so the read-back check
			// on users[1] tests that copy path.
			v.SignatureData = u.SignatureData;
			v.ToXML(file, true);

			User[] users = User.FromXML(file);
			Assert.Equal(new[]{"alice", "bob"}, Array.ConvertAll(users, x => x.username));
			Assert.Equal(ink, Encoding.ASCII.GetString(users[1].Signature.Save(PersistenceFormat.Base64InkSerializedFormat)));
			Assert.Equal(7, users[0].passes[0].pictid);
			Assert.Equal(new System.Drawing.Point(10, 20), users[0].passes[0].spots[0].pt);
			Assert.Equal(6F, users[0].passes[0].spots[0].dy);

			// Passing false replaces the file instead of appending, so only this one user is
			// expected back.
			u.ToXML(file, false);
			Assert.Single(User.FromXML(file));
		}

		[Fact]
		public void PicturesComeBackFromXML()
		{
			string file = Path.Combine(dir, "pictures.xml");
			Picture p = new Picture();
			p.pictid = 3;
			p.PictPath = Png(4, 5);
			Picture.ToXML(new Picture[]{p}, file);
			// The static ToXML wrote one picture and this call appends a second, so picts[1] is
			// the appended one.
			p.ToXML(file, true);

			Picture[] picts = Picture.FromXML(file);
			Assert.Equal(2, picts.Length);
			Assert.Equal(3, picts[1].pictid);
			Assert.Equal(p.PictPath, picts[1].PictPath);
			Assert.Equal(5, picts[1].Image.Height);

			// A stored picture's file is gone: appending another one fails and keeps the file.
			string before = File.ReadAllText(file);
			File.Delete(p.PictPath);
			Picture q = new Picture();
			q.PictPath = Png(4, 5);
			// The stored picture's file was deleted, so appending is expected to throw and leave
			// the file's text unchanged.
			Assert.ThrowsAny<Exception>(() => q.ToXML(file, true));
			Assert.Equal(before, File.ReadAllText(file));
		}

		[Fact]
		public void PictInfoCarriesTheImageAsBase64()
		{
			Picture p = new Picture();
			// A picture with no path yet is expected to report "INVALID".
			Assert.Equal("INVALID", p.PictInfo);
			p.PictPath = Png(4, 5);

			Picture q = new Picture();
			q.PictInfo = p.PictInfo;
			Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, q.Image.RawFormat);
			Assert.Equal(p.Image.Size, q.Image.Size);
		}

		[Fact]
		public void VerifyAcceptsACloseAttemptAndRefusesAFarOne()
		{
			PictPass template = Pass(1, 50, 50, 10, 10, 100, 30, 8, 8);
			// Both spots move by at most 2 pixels, well inside their 10 and 8 sizes, so 100 is
			// expected. In the next line the second spot moves by 30 in x and y, so 0 is expected.
			Assert.Equal(100, PictPass.Verify(template, Pass(1, 52, 51, 10, 10, 99, 31, 8, 8)));
			Assert.Equal(0, PictPass.Verify(template, Pass(1, 52, 51, 10, 10, 130, 60, 8, 8)));
		}

		[Fact]
		public void PasswordsComeBackFromXML()
		{
			string file = Path.Combine(dir, "passes.xml");
			Pass(1, 50, 50, 10, 10).ToXML(file, true);
			// This replaces the single pass written just before, so the read-back ids are 2, 3, 4.
			PictPass.ToXML(new PictPass[]{Pass(2, 1, 2, 3, 4), Pass(3)}, file);
			Pass(4, 5, 6, 7, 8).ToXML(file, true);

			PictPass[] passes = PictPass.FromXML(file);
			Assert.Equal(new[]{2, 3, 4}, Array.ConvertAll(passes, x => x.pictid));
			Assert.Equal(100, PictPass.Verify(Pass(4, 5, 6, 7, 8), passes[2]));
		}

		[Fact]
		public void VerifyRefusesAnotherPictureCountOrSize()
		{
			PictPass template = Pass(1, 50, 50, 10, 10);
			Assert.Equal(0, PictPass.Verify(template, Pass(2, 50, 50, 10, 10)));
			// The same picture with an extra spot is expected to fail, and so is a changed spot
			// size in the next line.
			Assert.Equal(0, PictPass.Verify(template, Pass(1, 50, 50, 10, 10, 50, 50, 10, 10)));
			Assert.Equal(0, PictPass.Verify(template, Pass(1, 50, 50, 20, 20)));
		}

		[Fact]
		public void VerifyTakesATinySpotAs13By13()
		{
			PictPass attempt = Pass(1, 50, 50, 2, 1);
			Assert.Equal(100, PictPass.Verify(Pass(1, 50, 50, 13, 13), attempt));
			// Verify is expected to widen the attempt's own spot in place, from 2 by 1 to 13.
			Assert.Equal(13F, attempt.spots[0].dx);
		}

		[Fact]
		public void FromXMLGivesNullForAMissingFile()
		{
			string file = Path.Combine(dir, "missing.xml");
			// A missing file is expected to give null, not an empty array.
			Assert.Null(User.FromXML(file));
			Assert.Null(Picture.FromXML(file));
			Assert.Null(PictPass.FromXML(file));
		}
	}
}
