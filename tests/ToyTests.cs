/*
 * Drives toy handling end to end: assigning and choosing toys, gaining and losing control, moving
 * a toy, drawing a line between toys, and replaying scene state to a user who joins later. Each
 * test starts from Harness.Session, which lists named participants, or from Harness.User, which
 * hands back a peer called laura that sends messages into the app. The test then clicks or sends,
 * and polls with Until until an RPC arrives or text appears on screen. InScene is the shared check
 * that a toy has left the selector and is free in the scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ToyTests
{
	/// <summary>
	/// Both conditions must hold: the toy is parented under activeToys, and its rigidbody
	/// constraints are cleared to None. A toy that has been reparented but is still constrained
	/// does not count.
	/// </summary>
	static bool InScene(Harness h, string toy) { return h.Toy(toy).transform.parent == h.Scene.activeToys.transform && h.Toy(toy).GetComponent<Rigidbody>().constraints == RigidbodyConstraints.None; }

	[Fact]
	public void TheFacilitatorAssignsAToyToAUser()
	{
		using var h = Harness.Session("Ana", "Beto");
		h.Click("asignar_Ana");
		Assert.Equal("Elije un Muñeco para Ana", h.Message);
		h.Click("Elegir muñeco");
		Host.ClickObject("lego1");
		// Delivery to the peer takes frames, so the test polls for the RPC instead of asserting
		// right away.
		h.Until(() => h.Bares[0].Rpc("AssignToy") != null, "assign");
		// param1 carries the user name and param2 the toy id.
		Assert.Equal(("Ana", "lego1"), (h.Bares[0].Rpc("AssignToy").GetUtfString("param1"), h.Bares[0].Rpc("AssignToy").GetUtfString("param2")));
		Assert.True(h.Shows("Ana: Padre"));
		// Once a toy is picked, the selector is hidden again.
		Assert.False(h.Scene.Toys.activeInHierarchy);
		h.Click("todos_Beto");
		Assert.True(h.Shows("Beto: todos los muñecos"));
	}

	[Fact]
	public void AUserReceivesAToyLosesItAndGetsThemAll()
	{
		using var h = Harness.User(out Bare laura);
		laura.Send("AssignToy", "Ana", "lego1");
		h.Until(() => h.Message == "Tienes el control de Padre", "control");
		Assert.True(InScene(h, "lego1"));
		// Giving another toy to Beto only produces a notice; reassigning lego1 to Beto is what
		// revokes Ana's control.
		laura.Send("AssignToy", "Beto", "lego2");
		h.Until(() => h.Shows("Beto controla ahora a Madre"), "other");
		laura.Send("AssignToy", "Beto", "lego1");
		h.Until(() => h.Message == "Ya no controlas a Padre", "revoked");
		// The toy id "all" is not a single toy; it leads to the state labelled "Constelando".
		laura.Send("AssignToy", "Ana", "all");
		h.Until(() => h.Shows("Constelando"), "all toys");
	}

	[Fact]
	public void AUserChoosesOnlyAToyStillInTheSelector()
	{
		using var h = Harness.User(out Bare laura);
		// Placing lego2 with a position message takes it out of the selector before the choice
		// opens.
		laura.SendPosition("lego2", 1, 1);
		h.Until(() => InScene(h, "lego2"), "lego2 taken");
		laura.Send("ChooseToy", "Ana");
		h.Until(() => h.Scene.Toys.activeInHierarchy, "selector");
		// Clicking a toy that is already in the scene must send nothing; five frames give such a
		// send time to happen before the null check.
		Host.ClickObject("lego2");
		h.Frame(5);
		Assert.Null(laura.Rpc("AssignToy"));
		Host.ClickObject("lego1");
		h.Until(() => laura.Rpc("AssignToy") != null, "chosen");
		Assert.Equal("lego1", laura.Rpc("AssignToy").GetUtfString("param2"));
		Assert.Equal("Has elegido a Padre", h.Message);

		using var f = Harness.Session("Ana");
		f.Click("elegir_Ana");
		f.Until(() => f.Bares[0].Rpc("ChooseToy") != null, "choose");
		f.Bares[0].Send("AssignToy", "Ana", "lego3");
		f.Until(() => f.Shows("Ana: Hijo"), "listed");
	}

	[Fact]
	public void AMovedToyReachesTheOthers()
	{
		using var h = Harness.User(out Bare laura);
		laura.Send("AssignToy", "Ana", "lego1");
		h.Until(() => InScene(h, "lego1"), "toy");
		h.Frame(2);
		Transform toy = h.Toy("lego1").transform;
		Vector3 start = toy.position;
		Host.SetAxis("Vertical", 1);
		// Fifty frames of 0.02 s make one second of held input, so a z change of about 10 means a
		// forward speed of about 10 units per second. The same second of turning gives 40 degrees,
		// so the turn rate is about 40 degrees per second.
		h.Frame(50, 0.02f);
		Host.SetAxis("Vertical", 0);
		Assert.InRange(toy.position.z - start.z, 9.9f, 10.1f);
		Host.SetAxis("Horizontal", 1);
		h.Frame(50, 0.02f);
		Host.SetAxis("Horizontal", 0);
		Assert.InRange(toy.eulerAngles.y, 39.9f, 40.1f);
		h.Until(() => laura.Got.Any(g => g.msg.ContainsKey("position") && g.msg.GetFloat("z") > start.z + 9.9f), "position sent");

		using var f = Harness.Session("Ana");
		f.Bares[0].SendPosition("lego2", 3, 4);
		f.Until(() => InScene(f, "lego2"), "copy moved");
		// SendPosition's two numbers land on x and z, and y stays 0.
		Assert.Equal(new Vector3(3, 0, 4), f.Toy("lego2").transform.position);
	}

	[Fact]
	public void AUsersLinePointsAtAnotherToyEverywhere()
	{
		using var h = Harness.User(out Bare laura);
		laura.Send("AssignToy", "Ana", "lego1");
		laura.SendPosition("lego2", 5, 0);
		h.Until(() => InScene(h, "lego1") && InScene(h, "lego2"), "toys");
		Host.ClickObject("lego2");
		h.Until(() => laura.Rpc("SetToysLine") != null, "line sent");
		Assert.Equal(("lego1", "lego2", true), (laura.Rpc("SetToysLine").GetUtfString("param1"), laura.Rpc("SetToysLine").GetUtfString("param2"), laura.Rpc("SetToysLine").GetBool("param3")));
		h.Frame();
		Vector3[] ends = Scene.LineEnds(h.Toy("lego1"));
		// The line starts 0.3 above the source toy's CentroGravedad and ends at the target's
		// CentroGravedad with no lift.
		Assert.Equal(h.Toy("lego1").transform.Find("CentroGravedad").position + new Vector3(0, 0.3f, 0), ends[0]);
		Assert.Equal(h.Toy("lego2").transform.Find("CentroGravedad").position, ends[1]);
		Vector3 facing = h.Toy("lego1").transform.forward, to = h.Toy("lego2").transform.position - h.Toy("lego1").transform.position;
		// This is the y part of the cross product of facing and direction, so near zero means
		// lego1 points along the line to lego2. For example, if lego1 sits at the origin facing
		// (1,0,0), then to is (5,0,0) and the result is 1*0 - 0*5 = 0.
		Assert.InRange(facing.x * to.z - facing.z * to.x, -0.01f, 0.01f);
		// Clicking the toy's own body clears its line, sends ResetToysLine and zeroes both ends.
		Host.ClickObject("lego1");
		h.Until(() => laura.Rpc("ResetToysLine") != null, "reset sent");
		Assert.False(h.Toy("lego1").GetComponent<LinePointer>().GetDest());
		Assert.All(Scene.LineEnds(h.Toy("lego1")), p => Assert.Equal(Vector3.zero, p));
	}

	[Fact]
	public void AUserWhoJoinsLaterGetsPositionsLabelsAndLines()
	{
		using var h = Harness.Session("Ana", "Beto");
		Bare ana = h.Bares[0];
		ana.SendPosition("lego1", 0, 0);
		ana.SendPosition("lego2", 4, 0);
		ana.Send("SetToysLine", "lego1", "lego2", false);
		ana.Send("SetLabel", "lego1", "Abuelo", true);
		h.Until(() => h.Toy("lego1").GetComponent<LinePointer>().GetDest() && h.Toy("lego1").GetComponent<ToyName>().GetText() == "Abuelo", "scene");
		// Beto leaves before Carla joins, so the room stays within its limit and Carla is not
		// kicked.
		h.Bares[1].Sfs.Disconnect();
		var carla = new Bare(h, "Carla");
		h.Until(() => carla.Rpc("SetToysLine") != null, "lines");
		// Exactly one position message arrives per placed toy, and the label reaches Carla with
		// its text in param2.
		Assert.Equal(2, carla.Got.Count(g => g.msg.ContainsKey("position")));
		Assert.Contains(carla.Got, g => g.msg.GetUtfString("param2") == "Abuelo");
	}
}
