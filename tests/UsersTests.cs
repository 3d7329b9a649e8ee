/*
 * Covers the user life cycle from both sides: joining, the session id exchange, the room limit,
 * kicks with and without a reason, closing the door, leaving, the room timer, chat and photo
 * capture. Most tests check the facilitator side through Harness.Session. Several then open a
 * second harness with Harness.User, whose peer laura sends the same commands, to check how the
 * user side reacts.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UsersTests
{
	[Fact]
	public void AnEnteringUserIsListedToldInTheChatAndGetsTheSessionId()
	{
		using var h = Harness.Session("Ana");
		Assert.True(h.Shows("Ana: sin muñeco"));
		Assert.True(h.Shows("Ana ha entrado en la sala"));
		// The room timer starts at sixty minutes.
		Assert.True(h.Shows("Tiempo restante: 60:00"));
		h.Until(() => h.Bares[0].Rpc("SetSessionID") != null, "session id");
		Assert.StartsWith("S", h.Bares[0].Rpc("SetSessionID").GetUtfString("param"));
	}

	[Fact]
	public void AUserAnswersTheSessionIdWithEnter()
	{
		using var h = Harness.User(out Bare laura);
		// The user's reply makes the server log an enter record. Laura is stored as terapeuta, Ana
		// as usuario, and the echoed id as sessionid.
		laura.Send("SetSessionID", "S7");
		h.Until(() => h.Server.Records.Any(r => r.cmd == "enter"), "enter");
		var enter = h.Server.Records.Single(r => r.cmd == "enter").data;
		Assert.Equal(("Laura", "Ana", "S7"), (enter.GetUtfString("terapeuta"), enter.GetUtfString("usuario"), enter.GetUtfString("sessionid")));
	}

	[Fact]
	public void AUserOverTheLimitIsKicked()
	{
		using var h = Harness.Session("Ana");
		// A session opened with one participant has a limit of 1, so Beto is kicked with an empty
		// reason and is never listed.
		var beto = new Bare(h, "Beto");
		h.Until(() => beto.Rpc("Kick") != null, "kick");
		Assert.Equal(("Beto", ""), (beto.Rpc("Kick").GetUtfString("param1"), beto.Rpc("Kick").GetUtfString("param2")));
		Assert.Equal("La sala ha alcanzado el límite de 1.   No ha podido entrar: Beto", h.Message);
		Assert.False(h.Shows("Beto:"));
	}

	[Fact]
	public void AKickWithoutReasonTellsTheUserTheRoomIsBusy()
	{
		using var h = Harness.User(out Bare laura);
		laura.Send("Kick", "Ana", "");
		h.Until(() => !h.Con.isInRoom(), "kicked");
		// An empty reason produces the busy message, and one frame later the login screen appears.
		Assert.StartsWith("La sala está ocupada", h.Message);
		h.Frame();
		Assert.True(h.Shows("Entrada de Usuario"));
	}

	[Fact]
	public void AClosedDoorLetsNoUserIn()
	{
		using var h = Harness.Session();
		h.Click("Opciones");
		h.Click("Cerrar puerta de la sala");
		Assert.True(h.Con.ClosedRoom);
		var ana = new Bare(h, "Ana");
		// Twenty frames give Ana time to get in if the door were open.
		h.Frame(20);
		Assert.Equal(0, h.GM.UsersOnline());
	}

	[Fact]
	public void ALeavingUserIsRemovedAndToldInTheChat()
	{
		using var h = Harness.Session("Ana");
		h.Bares[0].Sfs.Disconnect();
		h.Until(() => h.Shows("Ana ha salido de la sala"), "exit");
		Assert.False(h.Shows("Ana:"));
	}

	[Fact]
	public void ExpellingSendsTheReason()
	{
		using var h = Harness.Session("Ana");
		h.Click("expulsar_Ana");
		h.Until(() => h.Bares[0].Rpc("Kick") != null, "kick");
		Assert.Equal("El terapeuta te ha expulsado de la sala", h.Bares[0].Rpc("Kick").GetUtfString("param2"));

		using var u = Harness.User(out Bare laura);
		// A non-empty reason is shown word for word, and the user ends fully disconnected rather
		// than only out of the room.
		laura.Send("Kick", "Ana", "Hasta otra");
		u.Until(() => u.Message == "Hasta otra", "reason");
		u.Frame();
		Assert.False(u.Con.isConnected());
		Assert.True(u.Shows("Entrada de Usuario"));
	}

	[Fact]
	public void WhenTheTimeIsOverTheRoomCloses()
	{
		using var h = Harness.Session("Ana");
		// A single frame of 3601 seconds passes the 3600-second hour at once.
		h.Frame(1, 3601f);
		h.Until(() => h.Bares[0].Rpc("RoomClose") != null, "room close");
		Assert.Equal("El tiempo de uso de la sala ha terminado", h.Message);
		Assert.Equal(0, h.GM.UsersOnline());
		Assert.True(h.Con.ClosedRoom);
		// Closing the room also logs a close record on the server.
		Assert.Contains(h.Server.Records, r => r.cmd == "close");

		using var u = Harness.User(out Bare laura);
		laura.Send("RoomClose", "");
		u.Until(() => !u.Con.isInRoom(), "closed");
		Assert.StartsWith("La sala se ha CERRADO", u.Message);
	}

	[Fact]
	public void ChatLinesReachTheOthersAndTheFacilitatorsStandOut()
	{
		using var h = Harness.Session("Ana");
		h.Type("inputChat", "hola");
		h.Click("Enviar");
		h.Until(() => h.Bares[0].Rpc("ApplyGlobalChatText") != null, "chat");
		Assert.Equal("Laura: hola", h.Bares[0].Rpc("ApplyGlobalChatText").GetUtfString("param"));
		// The facilitator's own line is wrapped in yellow.
		Assert.True(h.Shows("<color=yellow>Laura: hola</color>"));

		using var u = Harness.User(out Bare laura);
		var beto = new Bare(u, "Beto");
		laura.Send("ApplyGlobalChatText", "Laura: bienvenidos");
		beto.Send("ApplyGlobalChatText", "Beto: gracias");
		// Only Laura's lines are highlighted; Beto's line arrives as plain text.
		u.Until(() => u.Shows("<color=yellow>Laura: bienvenidos</color>") && u.Shows("Beto: gracias") && !u.Shows("<color=yellow>Beto"), "lines");
	}

	[Fact]
	public void ThePhotoButtonSavesAPicture()
	{
		using var h = Harness.Session();
		h.Click("PhotoButton");
		string dir = Path.Combine(h.Data, "capturas");
		// Exactly one capture exists; its name ends in 1_ plus four digits, matching capture
		// number 1.
		string file = Directory.GetFiles(dir).Single();
		Assert.Matches(@"1_\d{4}\.png$", file);
		// The file must begin with these four header bytes.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(file).Take(4));
		Assert.StartsWith("Captura número 1 guardada en: ", h.Message);
		Assert.True(h.Scene.photoButton.activeInHierarchy);

		using var u = new Harness(false);
		// The harness built with false has the photo button hidden.
		Assert.False(u.Scene.photoButton.activeInHierarchy);
	}
}
