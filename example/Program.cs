namespace torleLix.PictorialLoginCtrl
{
	using System;
	using Microsoft.Ink;

	/// <summary>
	/// A caller's part, once: registers a user with a pictorial password on the picture
	/// given on the command line, reads users and pictures back and checks two attempts.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Three spots of 20 by 20 on the picture, all moved by <paramref name="shift"/>.
		/// </summary>
		static PictPass NewPass(int pictid, int shift)
		{
			PictPass pass = new PictPass();
			pass.pictid = pictid;
			pass.spots = new PassSpot[3];
			for(int i=0; i<3; i++) {
				pass.spots[i] = new PassSpot();
				pass.spots[i].pt = new System.Drawing.Point(30 + 30*i + shift, 90 - 25*i + shift);
				pass.spots[i].dx = 10;
				pass.spots[i].dy = 10;
			}
			return pass;
		}

		static void Main(string[] args)
		{
			Picture pict = new Picture();
			pict.pictid = 1;
			// The PictPath setter opens the picture file at once, so it must exist.
			pict.PictPath = args[0];
			pict.ToXML("pictures.xml", true);

			User user = new User();
			user.username = "alice";
			// There is no pen here: the signature's ink is loaded from ink data saved before (of an empty ink).
			user.Signature = new Ink();
			user.Signature.Load(new Ink().Save(PersistenceFormat.Base64InkSerializedFormat));
			user.passes = new PictPass[]{NewPass(pict.pictid, 0)};
			user.ToXML("users.xml", true);

			User[] users = User.FromXML("users.xml");
			Console.WriteLine("users: " + users.Length);
			Console.WriteLine("pictures: " + Picture.FromXML("pictures.xml").Length);

			// Appending keeps the users of earlier runs, so the user just written is the last one.
			PictPass stored = users[users.Length - 1].passes[0];
			// Shift 2 on 20 by 20 spots gives an overlap of 18 by 18 = 324 of 400, so Verify gives
			// 100.
			Console.WriteLine("close attempt: " + PictPass.Verify(stored, NewPass(pict.pictid, 2)));
			// Shift 40 leaves no overlap, so Verify gives 0.
			Console.WriteLine("far attempt: " + PictPass.Verify(stored, NewPass(pict.pictid, 40)));
		}
	}
}
