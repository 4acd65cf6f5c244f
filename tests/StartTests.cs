/*
 * Checks that a fresh profile starts with 3000 money, 10 gold and a numbered Snowboarder name, and
 * is saved encrypted, read back, and kept across a relaunch.
 */
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class StartTests : GameTest {
	[Fact]
	public void ProfileIsSavedEncryptedAndReadBack () {
		Launch();
		Assert.Equal(3000u, Base.profile.money);
		Assert.Equal(10u, Base.profile.gold);
		Assert.Matches("^Snowboarder[0-9]{4}$", Base.profile.name);
		string name = Base.profile.name;
		Saver.EncryptProfileFile();
		byte[] file = File.ReadAllBytes(Path.Combine(dir, "valnoza.bin"));
		// Neither the name nor its common prefix appears in the file as UTF-8 or UTF-16 text.
		Assert.DoesNotContain(name, Encoding.UTF8.GetString(file));
		Assert.DoesNotContain("Snowboarder", Encoding.Unicode.GetString(file));

		Base.profile = new Base.MainData();
		Saver.DecryptProfileFile();
		Assert.Equal(name, Base.profile.name);
		Assert.Equal(3000u, Base.profile.money);

		Relaunch();
		Assert.Equal(name, Base.profile.name);
		Assert.Equal(2, Base.profile.totalRun);
	}
}
