/*
 * Tests for csTextFile: reading "#" scenes and their "@" list records, and a URL-safe Base64 round
 * trip.
 */
using System;
using System.Text;
using Xunit;

public class TextFileTests {
	[Fact]
	public void ListRecordsStopAtTheNextScene() {
		csTextFile src = new csTextFile();
		// The header line ends in \r\n and the rest end in \n, so both line endings must parse.
		Assert.True(src.parse("#1 6 1\r\nsvn\r\n#100\n@ 1 2\nfirst\n@ 3 4\nsecond\n#101 7\nnext\n"));
		Assert.True(src.readScene(100));
		Assert.True(src.readNextScene());
		Assert.Equal(2, src.getIntArg(1));
		Assert.Equal("first", src.readNextLine());
		Assert.True(src.readNextScene());
		Assert.Equal(3, src.getIntArg(0));
		Assert.Equal("second", src.readNextLine());
		Assert.Null(src.readNextLine());
		// The list ends at the "#101" scene line.
		Assert.False(src.readNextScene());
		Assert.True(src.readScene(101));
		Assert.Equal(7, src.getIntArg(0));
		Assert.Equal("next", src.readNextLine());
		// Scenes can be read out of order, returning to scene 1.
		Assert.True(src.readScene(1));
		Assert.Equal(6, src.getIntArg(0));
		Assert.Equal("svn", src.readNextLine());
	}

	[Fact]
	public void Base64URLSafeRoundTrips() {
		string text = "Pilot 홍길동 ~?>";
		string safe = csTextFile.StringToBase64URLSafe(text);
		Assert.DoesNotContain("+", safe);
		Assert.DoesNotContain("/", safe);
		Assert.DoesNotContain("=", safe);
		string b64 = safe.Replace('-', '+').Replace('_', '/');
		// Restores the padding, for example length 10 gives (4 - 2) % 4 = 2 '=' signs and length
		// 12 gives none.
		b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
		Assert.Equal(text, Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
	}
}
