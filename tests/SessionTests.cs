using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class SessionTests
{
	[Fact]
	public void FacilitatorLoginChecksTheRoomAndTheClaveThenShowsTheBonusesAndDropsTheConnection()
	{
		using var h = new Harness();
		// No account named "Nadie" exists, which is reported as an unknown room and leaves the
		// therapist's login screen up.
		h.Login("Nadie", "x");
		h.Until(() => h.Shows("Sala no encontrada. Verifica el Nombre"), "unknown room");
		Assert.True(h.Shows("Entrada del Terapeuta"));
		using var h2 = new Harness();
		h2.Login("Laura", "x");
		h2.Until(() => h2.Shows("Clave Incorrecta"), "wrong clave");
		h2.Type("inputClave", "luna");
		h2.Click("Entrar");
		// With zero bonuses the bonus screen shows, then the client drops the connection and
		// offers no session button.
		h2.Until(() => h2.Shows("Bonos: 0   Mini bonos: 0"), "bonus screen");
		h2.Until(() => !h2.Con.isConnected(), "connection dropped");
		Assert.False(h2.Shows("Usar 1 bonos"));
	}

	[Fact]
	public void LoginMistakesKeepTheirMessage()
	{
		using var h = new Harness();
		h.Type("inputName", "Laura");
		h.Click("Entrar");
		Assert.True(h.Shows("Escribe tu nombre y tu clave"));
		// Once the server is stopped, a complete login reports that it cannot connect.
		h.Server.Stop();
		h.Type("inputClave", "luna");
		h.Click("Entrar");
		h.Until(() => h.Shows("No se puede conectar con el servidor"), "no server");
	}

	[Fact]
	public void AnUnpaidSessionIsRefused()
	{
		using var h = new Harness();
		h.Server.Give("Laura", 1, 0, false);
		h.Login();
		h.Until(() => h.Shows("Usar 1 bonos"), "bonus button");
		// Another client spends Laura's only bonus through the "use" extension before she clicks,
		// so her session is refused.
		var other = new Bare(h, "Otro");
		var use = new SFSObject();
		use.PutUtfString("terapeuta", "Laura");
		use.PutInt("bonus", 1);
		other.Sfs.Send(new ExtensionRequest("use", use));
		h.Frame(20);
		h.Click("Usar 1 bonos");
		h.Until(() => h.Message.StartsWith("La sala no está disponible"), "refusal");
		Assert.False(h.Con.isInRoom());
	}

	/// <summary>
	/// One bonus gives 60 minutes and a mini bonus 15; a flat rate gives 180 without using up the
	/// two bonuses, and logging in again shows the counts left.
	/// </summary>
	[Theory]
	[InlineData(1, 0, false, "Usar 1 bonos", "60:00", "Bonos: 0   Mini bonos: 0")]
	[InlineData(0, 1, false, "Mini bono", "15:00", "Bonos: 0   Mini bonos: 0")]
	[InlineData(2, 0, true, "Tarifa plana", "180:00", "Bonos: 2   Mini bonos: 0")]
	public void ASessionStartsWithTheTimeOfItsBonusAndTheCountsDrop(int bonus, int mini, bool flat, string button, string time, string after)
	{
		using var h = new Harness();
		h.Server.Give("Laura", bonus, mini, flat);
		h.StartSession(button);
		new Bare(h, "Ana");
		h.Until(() => h.Shows("Tiempo restante: " + time), "count-down");
		h.Click("Salir");
		h.Type("inputClave", "luna");
		h.Click("Entrar");
		h.Until(() => h.Shows(after), "counts");
	}

	[Fact]
	public void AUserJoinsTheTherapistsRoomAndAnUnknownRoomSendsHimBack()
	{
		using var h = Harness.User(out Bare laura);
		Assert.True(h.Shows("Observador"));
		h.Click("Salir");
		Assert.True(h.Shows("Entrada de Usuario"));
		h.UserLogin("Ana", "Nadie");
		h.Until(() => h.Shows("Sala no encontrada"), "join error");
		Assert.True(h.Shows("Entrada de Usuario"));
		h.UserLogin("Ana", "Laura");
		Assert.True(h.Con.isInRoom());
	}

	[Fact]
	public void TheFacilitatorsJoinSendsPresentationsAndAHelloListsTheUser()
	{
		using var h = new Harness();
		// Ana is in Laura's room before the facilitator joins, so she receives the Presentations
		// sent on that join.
		var ana = new Bare(h, "Ana");
		h.Server.Give("Laura", 1, 0, false);
		h.StartSession("Usar 1 bonos");
		h.Until(() => ana.Rpc("Presentations") != null, "presentations");
		ana.Send("Hello", "Ana", "lego2");
		h.Until(() => h.Shows("Ana: Madre") && ana.Rpc("ReSynchToys") != null, "listed and asked");
		Assert.Equal("Ana", ana.Rpc("ReSynchToys").GetUtfString("param"));
		// A second Hello from a user already listed must not ask for another resynch.
		ana.Send("Hello", "Ana", "lego2");
		h.Frame(20);
		Assert.Single(ana.Got, g => g.msg.GetUtfString("RPC") == "ReSynchToys");
	}

	[Fact]
	public void AUserAnswersPresentationsWithHello()
	{
		using var h = Harness.User(out Bare laura);
		laura.Send("Presentations", "");
		h.Until(() => laura.Rpc("Hello") != null, "hello");
		// Presentations also sets the user's message, and the Hello names the user in param1.
		Assert.Equal("El Terapeuta ya ha llegado", h.Message);
		Assert.Equal("Ana", laura.Rpc("Hello").GetUtfString("param1"));
	}

	[Fact]
	public void SalirClosesTheSessionAndBothSidesGoBackToTheirLogin()
	{
		using var h = Harness.Session("Ana");
		h.Click("Salir");
		h.Until(() => h.Server.Records.Any(r => r.cmd == "close"), "close");
		// The close record's controlnum must be all digits.
		Assert.Matches("^[0-9]+$", h.Server.Records.Single(r => r.cmd == "close").data.GetUtfString("controlnum"));
		Assert.True(h.Shows("Entrada del Terapeuta"));

		using var u = Harness.User(out Bare laura);
		u.Click("Salir");
		u.Frame();
		Assert.True(u.Shows("Entrada de Usuario"));
		// A user's Salir also drops the connection.
		Assert.False(u.Con.isConnected());
	}

	[Fact]
	public void QuittingInTheRoomClosesTheSession()
	{
		using var h = Harness.Session();
		Host.Quit();
		h.Until(() => h.Server.Records.Any(r => r.cmd == "close"), "close");
	}

	[Fact]
	public void KeepAliveIsSentEveryMinuteInTheRoom()
	{
		using var h = Harness.Session("Ana");
		Bare ana = h.Bares[0];
		// A 61 s frame passes the one-minute mark; clearing Got means the second wait needs a new
		// NOP.
		h.Frame(1, 61f);
		h.Until(() => ana.Rpc("NOP") != null, "first NOP");
		ana.Got.Clear();
		h.Frame(1, 61f);
		h.Until(() => ana.Rpc("NOP") != null, "second NOP");
	}
}
