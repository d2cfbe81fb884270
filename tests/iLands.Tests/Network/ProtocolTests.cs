using System;
using System.IO;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Xunit;

namespace iLands.Tests {
	// The rules that the Facebook jobs rest on: the wire format, logins and the server's checks.
	[Collection("Game")]
	public class ProtocolTests : ServerTest {
		static byte[] Bytes(SFSObject message) {
			MemoryStream stream = new MemoryStream();
			Wire.Write(stream, message);
			return stream.ToArray();
		}

		[Fact]
		public void EveryTypeSurvivesTheWire() {
			SFSObject sent = new SFSObject(), inner = new SFSObject();
			SFSArray array = new SFSArray();
			inner.PutUtfString("text", "héllo");
			array.AddSFSObject(inner);
			sent.PutBool("bool", true);
			sent.PutByte("byte", 250);
			sent.PutInt("int", -7);
			sent.PutLong("long", 1L << 40);
			sent.PutFloat("float", 1.5f);
			sent.PutFloatArray("floats", new[] { 1f, -2.25f });
			sent.PutByteArray("bytes", new ByteArray(new byte[] { 1, 255 }));
			sent.PutSFSObject("object", inner);
			sent.PutSFSArray("array", array);
			byte[] bytes = Bytes(sent);
			SFSObject got = Wire.Read(new MemoryStream(bytes));
			Assert.Equal(bytes, Bytes(got));
			Assert.Equal("héllo", got.GetSFSArray("array").GetSFSObject(0).GetUtfString("text"));
			Assert.Null(Wire.Read(new MemoryStream()));
		}

		[Fact]
		public void AWrongPasswordIsRetriedOnceThenTheServerIsBusy() {
			TestGame game = Net.Login(server, "alice");
			NetworkBehavior network = NetworkHelper.networkScript;
			network.userPassword = "wrong";
			Net.Choose(game, 0);
			Net.Alerted(game, "Server is busy or full. Try again later.");
			Assert.Equal(0, network.retryCount);
		}

		[Fact]
		public void ServerRefusesWrongPasswordsUnknownIslandsAndVisitorsPermission() {
			Peer peer = new Peer(server);
			peer.sfs.Send(new LoginRequest("100002", "wrong", "SimpleChat", new SFSObject()));
			peer.Wait(SFSEvent.LOGIN_ERROR);
			Assert.False(new Peer(server).Join("bob", "nobody").GetBool("success"));
			Peer bob = new Peer(server);
			bob.Join("bob", "alice");
			bob.Send("setPermission", d => d.PutBool("permission", true));
			Assert.False(new Peer(server).Join("carol", "alice").GetBool("permission"));
			Assert.Throws<AggregateException>(() => Peer.Web(server, "/app/user.php?access_token=unknown"));
			Assert.Throws<AggregateException>(() => Peer.Web(server, "/minelands/app/settings.php?u=100001&p=wrong&permission=1"));
		}
	}
}
