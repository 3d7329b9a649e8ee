/*
 * Tests behaviour shared by every client, each on a fresh facilitator scene from Harness that is
 * disposed at the end. The tests cover translations, the timed message, the frame-rate counter,
 * toy colours and centre of mass, and the star background.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EveryClientTests
{
	[Fact]
	public void I18nTranslatesMarksMissingTermsAndChangesLanguage()
	{
		using var h = new Harness();
		Assert.Equal("Salir", I18n.i18n.tr("Salir"));
		Assert.Equal("Falta!", I18n.i18n.tr("Falta"));
		Assert.Equal("Falta 3", I18n.i18n.tr("Falta {0}", 3));
		Assert.Equal("Bonos: 2   Mini bonos: 1", I18n.i18n.tr("Bonos: {0}   Mini bonos: {1}", 2, 1));
		I18n.i18n.setLocale("en");
		Assert.Equal("Salir!", I18n.i18n.tr("Salir"));
		// I18n.i18n is static, so the locale goes back to "es" for the tests that follow.
		I18n.i18n.setLocale("es");
	}

	[Fact]
	public void MessageShowsForItsDurationAndAnEmptyNoticeCancelsPendingCloses()
	{
		using var h = new Harness();
		h.GM.Message("Hola");
		h.Frame();
		Assert.True(h.Shows("Hola"));
		// After 0.02 s plus 100 × 0.049 s = 4.92 s the message still shows; three more 0.05 s
		// frames reach 5.07 s and clear it.
		h.Frame(100, 0.049f);
		Assert.Equal("Hola", h.Message);
		h.Frame(3, 0.05f);
		Assert.Equal(string.Empty, h.Message);

		h.GM.Message("uno");
		h.Frame();
		h.Scene.mainCamera.GetComponent<Message>().CloseMessage();
		h.Frame();
		// About 3.04 s pass before "dos" and 2.5 s after it; "dos" still showing 5.5 s after "uno"
		// means closing "uno" left no pending close to clear the next message.
		h.Frame(1, 3f);
		h.GM.Message("dos");
		h.Frame(1, 2.5f);
		Assert.Equal("dos", h.Message);
	}

	[Fact]
	public void FpsCounterShowsTheMeanRateAndNeedsAText()
	{
		using var h = new Harness();
		h.Frame(60, 1 / 60f);
		Assert.Equal("60", h.Scene.fps.GetComponent<Text>().text);
		var bare = new GameObject("noText").AddComponent<FPSCounter>();
		// Without a Text on its object the counter disables itself after one frame.
		h.Frame();
		Assert.False(bare.enabled);
	}

	[Fact]
	public void ToyColourTintsOnlyMesh3To7AndTheLight()
	{
		using var h = new Harness();
		GameObject red = h.Toy("lego1"), black = h.Toy("lego4");
		Assert.All(red.GetComponentsInChildren<MeshRenderer>(), m => Assert.Equal(m.name == "Mesh1" ? Color.white : Color.red, m.material.color));
		Assert.Equal(Color.red, red.GetComponentInChildren<Light>().color);
		Assert.Equal(Color.grey, black.GetComponentInChildren<Light>().color);
		Object.Destroy(red.GetComponentInChildren<Light>().gameObject);
		red.GetComponent<SetToyColor>().SetMainColor(Color.blue);
		Assert.Equal(Color.blue, red.transform.Find("Mesh7").GetComponent<MeshRenderer>().material.color);
	}

	[Fact]
	public void CentreOfMassIsTheMarkersLocalPosition()
	{
		using var h = new Harness();
		Assert.Equal(new Vector3(0, 0.5f, 0), h.Toy("lego2").GetComponent<Rigidbody>().centerOfMass);
	}

	[Fact]
	public void StarsSurroundTheCameraAndAreRedrawnWhenItMovesOrTheScreenChanges()
	{
		using var h = new Harness();
		VectorPoints stars = h.Scene.stars.GetComponent<CreateStarBackground>().stars;
		Assert.Equal(2000, stars.points.Length);
		Assert.All(stars.points, p => Assert.InRange(p.magnitude, 99.9f, 100.1f));
		Assert.All(stars.widths, w => Assert.Contains(w, new[] { 1f, 2f, 3f }));
		Assert.All(stars.colors, c => Assert.InRange(c.r, 0.25f, 1f));
		// Emptied so that drawn can reveal a new draw: an idle frame leaves it empty, while a
		// Mouse X movement redraws all 2000 points.
		stars.drawn = new Vector3[0];
		h.Frame();
		Assert.Empty(stars.drawn);
		Host.SetAxis("Mouse X", 1);
		h.Frame();
		Assert.Equal(2000, stars.drawn.Length);
		Host.SetAxis("Mouse X", 0);
		// Screen.height is static, so it is set back to 768 after the frame in which the changed
		// height makes the component build a new VectorPoints.
		Screen.height = 600;
		h.Frame();
		Screen.height = 768;
		Assert.NotSame(stars, h.Scene.stars.GetComponent<CreateStarBackground>().stars);
	}
}
