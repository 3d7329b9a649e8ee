/*
 * Tests the facilitator's tools from both sides. Each test first drives the facilitator scene by
 * clicks and checks the RPCs that a bare user client receives. It then builds a user scene with a
 * bare facilitator sending the same RPCs and checks what that user sees. Labels, first-person
 * view, zones, saved scenes, resets, the toy selector and camera sync are covered.
 */
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class FacilitatorToolsTests
{
	// The facilitator's session with Ana, lego1 and lego2 in the scene, and the options shown.
	static Harness WithToys()
	{
		var h = Harness.Session("Ana");
		// Ana's bare client places lego1 at x 0 and lego2 at x 4 under _ActiveToys, and the wait
		// ends once both have arrived in the facilitator's scene.
		h.Bares[0].SendPosition("lego1", 0, 0);
		h.Bares[0].SendPosition("lego2", 4, 0);
		h.Until(() => h.Scene.activeToys.transform.childCount == 2, "toys in the scene");
		h.Click("Opciones");
		return h;
	}

	[Fact]
	public void LabellingAToyShowsItToUsersOnlyWhenVisible()
	{
		using var h = WithToys();
		h.Click("Etiquetar Muñeco");
		Host.ClickObject("lego1");
		h.Frame(2);
		Assert.True(h.Shows("Etiqueta para: el muñeco padre"));
		Host.Type("Abuelo");
		Host.Enter();
		h.Until(() => h.Bares[0].Rpc("SetLabel") != null, "label");
		// A label set without "Siempre Visible" goes out with param3 false, yet it still shows on
		// the facilitator's own toy.
		Assert.False(h.Bares[0].Rpc("SetLabel").GetBool("param3"));
		Assert.True(h.Toy("lego1").GetComponent<ToyName>().isTextShown());
		h.Click("Etiquetar Muñeco");
		Host.ClickObject("lego2");
		h.Frame(2);
		h.Click("Siempre Visible");
		h.Click("Aceptar");
		h.Until(() => h.Bares[0].Rpc("SetLabel").GetUtfString("param1") == "lego2" && h.Bares[0].Rpc("SetLabel").GetBool("param3"), "always visible");
		// Cleared so that the count below sees only what "Mostrar etiquetas" sends: both labels
		// again, each with param3 true.
		h.Bares[0].Got.Clear();
		h.Click("Mostrar etiquetas");
		h.Until(() => h.Bares[0].Got.Count(g => g.msg.GetUtfString("RPC") == "SetLabel" && g.msg.GetBool("param3")) == 2, "sent again");

		using var u = Harness.User(out Bare laura);
		laura.SendPosition("lego1", 0, 0);
		laura.Send("SetLabel", "lego1", "Oculta", false);
		// Absence can't be waited for, so a fixed 20 frames give the hidden label time to arrive.
		u.Frame(20);
		Assert.False(u.Toy("lego1").GetComponent<ToyName>().isTextShown());
		laura.Send("SetLabel", "lego1", "Visible", true);
		u.Until(() => u.Shows("Visible"), "shown");
	}

	[Fact]
	public void FirstPersonPutsTheCameraBehindTheToyEverywhere()
	{
		using var h = WithToys();
		h.Click("Primera persona");
		Host.ClickObject("lego2");
		h.Until(() => h.Bares[0].Rpc("FPVToy") != null, "fpv");
		h.Frame();
		// lego2 stands at (4, 0, 0) with zero rotation, and the camera goes one unit up and one
		// back along z.
		Assert.Equal(new Vector3(4, 1, -1), h.Scene.mainCamera.transform.position);
		h.Click("[x]");
		h.Until(() => h.Bares[0].Rpc("ResetFPV") != null, "reset");
		Assert.NotEqual(new Vector3(4, 1, -1), h.Scene.mainCamera.transform.position);

		using var u = Harness.User(out Bare laura);
		laura.SendPosition("lego1", 2, 0);
		laura.Send("FPVToy", "lego1");
		// The same rule holds on a user's client: lego1 at (2, 0, 0) puts the camera at (2, 1,
		// -1).
		u.Until(() => u.Scene.mainCamera.transform.position == new Vector3(2, 1, -1), "behind");
	}

	[Fact]
	public void ZonesKeepTheirDefaultsAndAreShownAndHiddenForUsers()
	{
		using var h = WithToys();
		// A stored "franja1" value must appear in the form that "Tres Franjas" opens.
		PlayerPrefs.SetString("franja1", "Ayer");
		h.Click("Ver Zonas");
		h.Click("Cancelar");
		Assert.False(h.GM.ShowZones);
		h.Click("Ver Zonas");
		h.Click("Cuadrantes");
		h.Click("Tres Franjas");
		Assert.Contains(Host.Screen, s => s.value == "Ayer");
		Host.Type("Ayer y hoy");
		h.Click("Activar");
		h.Frame();
		// The typed label replaces the stored one, while the other bands keep defaults such as
		// "Futuro".
		Assert.True(h.Shows("Ayer y hoy") && h.Shows("Futuro"));
		Assert.Equal("Ayer y hoy", PlayerPrefs.GetString("franja1"));
		h.Click("Mostrar");
		h.Until(() => h.Bares[0].Rpc("ZoneShow") != null, "zones sent");
		// The band that was not edited keeps its default "Presente" when sent.
		Assert.Equal(("Ayer y hoy", "Presente"), (h.Bares[0].Rpc("ZoneShow").GetUtfString("param1"), h.Bares[0].Rpc("ZoneShow").GetUtfString("param2")));
		h.Click("Ocultar Zonas");
		h.Until(() => h.Bares[0].Rpc("ZoneReset") != null, "zones hidden");
		Assert.False(h.Shows("Futuro"));

		using var u = Harness.User(out Bare laura);
		// Built by hand because Bare.Send names a lone argument "param" only, while this message
		// needs "param" false beside param1 to param4; four labels give the quadrant layout.
		var zones = new SFSObject();
		zones.PutUtfString("RPC", "ZoneShow");
		zones.PutBool("param", false);
		for (int i = 1; i <= 4; i++) zones.PutUtfString("param" + i, "Z" + i);
		laura.Sfs.Send(new ObjectMessageRequest(zones));
		u.Until(() => u.Shows("Z4"), "quadrants");
		laura.Send("ZoneReset", "");
		u.Until(() => !u.Shows("Z4"), "hidden");
	}

	[Fact]
	public void ASavedSceneIsListedNewestFirstAndLoadedEverywhere()
	{
		using var h = WithToys();
		h.Click("Cargar Escena");
		h.Frame();
		Assert.Equal("No hay escenas guardadas", h.Message);
		for (int i = 1; i <= 2; i++)
		{
			h.Toy("lego1").GetComponent<LinePointer>().SetToysLine("lego2");
			h.Toy("lego1").GetComponent<ToyName>().SetText("Abuelo");
			h.Click("Guardar Escena");
			Host.Type("escena" + i);
			Host.Enter();
			h.Frame(2);
			Assert.Equal("Escena guardada !", h.Message);
		}
		h.Click("Reiniciar viñeta");
		Assert.Equal(0, h.Scene.activeToys.transform.childCount);
		h.Click("Cargar Escena");
		// Entries are recognised by ":  escena" and listed newest first, so list[1] is escena1.
		var list = Host.Screen.Where(s => s.text.Contains(":  escena")).Select(s => s.text).ToList();
		Assert.True(list[0].EndsWith("escena2") && list[1].EndsWith("escena1"));
		h.Bares[0].Got.Clear();
		h.Click(list[1]);
		h.Until(() => h.Bares[0].Rpc("SetToysLine") != null, "scene sent");
		// Loading resets the users' scene before sending the saved one.
		Assert.NotNull(h.Bares[0].Rpc("GameReset"));
		Assert.Equal(2, h.Scene.activeToys.transform.childCount);
		Assert.True(h.Toy("lego1").GetComponent<ToyName>().isTextShown());
		Assert.True(h.Shows("Escena: " + list[1]));
	}

	[Fact]
	public void ResettingPutsEveryToyBackInTheSelectorEverywhere()
	{
		using var h = WithToys();
		h.Toy("lego1").GetComponent<ToyName>().SetText("Abuelo");
		Vector3 origin = h.Toy("lego1").GetComponent<ToyControl>().GetOrigPos();
		h.Click("Reiniciar viñeta");
		h.Until(() => h.Bares[0].Rpc("GameReset") != null, "reset sent");
		// A reset returns each toy to its original position, freezes its body and clears its
		// label.
		Assert.Equal(origin, h.Toy("lego1").transform.position);
		Assert.Equal(RigidbodyConstraints.FreezeAll, h.Toy("lego1").GetComponent<Rigidbody>().constraints);
		Assert.Equal(string.Empty, h.Toy("lego1").GetComponent<ToyName>().GetText());

		using var u = Harness.User(out Bare laura);
		// The bare facilitator assigns lego1 to Ana, which brings it into her scene; a GameReset
		// takes it out again and leaves her as "Observador".
		laura.Send("AssignToy", "Ana", "lego1");
		u.Until(() => u.Scene.activeToys.transform.childCount == 1, "toy");
		laura.Send("GameReset", "");
		u.Until(() => u.Scene.activeToys.transform.childCount == 0, "reset");
		Assert.True(u.Shows("Observador"));
	}

	[Fact]
	public void TheSelectorOpensClosesAndLetsTheFacilitatorTakeAToy()
	{
		using var h = Harness.Session("Ana");
		h.Click("Elegir muñeco");
		// The first click raises the selector to y 4, the second hides it and the third opens it
		// again.
		Assert.Equal(4f, h.Scene.Toys.transform.position.y);
		h.Click("Elegir muñeco");
		Assert.False(h.Scene.Toys.activeInHierarchy);
		h.Click("Elegir muñeco");
		Host.ClickObject("lego3");
		// Taking lego3 sends its position to the users and moves it under the active toys.
		h.Until(() => h.Bares[0].Got.Any(g => g.msg.GetUtfString("name") == "lego3"), "position sent");
		Assert.Equal(h.Scene.activeToys.transform, h.Toy("lego3").transform.parent);
	}

	[Fact]
	public void TheFacilitatorsCameraReachesTheUsers()
	{
		using var h = WithToys();
		h.Click("Sincronizar cámara");
		Host.SetAxis("Mouse X", 1);
		h.Frame(2);
		Host.SetAxis("Mouse X", 0);
		h.Until(() => h.Bares[0].Got.Any(g => g.msg.ContainsKey("camposition")), "camera sent");

		using var u = Harness.User(out Bare laura);
		var cam = new SFSObject();
		cam.PutUtfString("camposition", "1");
		cam.PutFloat("x", 90);
		cam.PutFloat("y", 0);
		cam.PutFloat("distance", 10);
		laura.Sfs.Send(new ObjectMessageRequest(cam));
		// x 90, y 0 and distance 10 put the user's camera at (-10, 0, 0).
		u.Until(() => u.Scene.mainCamera.transform.position == new Vector3(-10, 0, 0), "camera moved");
	}

	[Fact]
	public void ToysVisibleAtStartAreFreeOnAUsersClient()
	{
		// lego3 is marked Visible in setup, before the first frames run, so it starts among the
		// active toys and unfrozen, while lego1 stays in the selector.
		using var h = new Harness(false, s => s.Toys.transform.Find("lego3").GetComponent<ToyControl>().Visible = true);
		Assert.Equal(h.Scene.activeToys.transform, h.Toy("lego3").transform.parent);
		Assert.Equal(RigidbodyConstraints.None, h.Toy("lego3").GetComponent<Rigidbody>().constraints);
		Assert.Equal(h.Scene.Toys.transform, h.Toy("lego1").transform.parent);
	}
}
