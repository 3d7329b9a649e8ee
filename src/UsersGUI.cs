/*
 * Keeps the facilitator's list of users in join order, with the toy each one holds. An empty
 * string means no toy, "all" means every toy, and any other value is a toy's name. OnGUI draws
 * this list only for a facilitator in a room, with buttons that assign or choose a toy, give all
 * toys, or expel a user through GameManager RPCs.
 */
using System.Collections.Generic;
using UnityEngine;

// The facilitator's list of users and their toys, with the buttons that hand toys out or expel a user.
public class UsersGUI : MonoBehaviour
{
	private List<string>				users				= new List<string>();
	private Dictionary<string, string>	toys				= new Dictionary<string, string>();
	private GameManager					gameManager;
	private ConnectionGUI				connectionGUI;

	void Awake()
	{
		gameManager = GetComponent<GameManager>();
		connectionGUI = GetComponent<ConnectionGUI>();
	}

	public bool AddUser(string name)
	{
		// A name already listed is not added again, and the call returns false.
		if (users.Contains(name)) return false;
		users.Add(name);
		toys[name] = string.Empty;
		return true;
	}

	public bool DeleteUser(string name)
	{
		toys.Remove(name);
		// Returns whether the user was listed. The toy entry is removed either way.
		return users.Remove(name);
	}

	public int countUsers() { return users.Count; }

	// The users listed, plus this one when he is not listed yet.
	public int countAllUsers(string name) { return users.Count + (users.Contains(name) ? 0 : 1); }

	public void AddUserData(string name, string toy)
	{
		AddUser(name);
		// Adds the user when missing, then overwrites the toy.
		toys[name] = toy;
	}

	// A toy has one user: whoever had it loses it.
	public void SetToyForUser(string name, string toy)
	{
		foreach (string user in users)
		{
			// Example: when ana holds lego1 and luis is given lego1, ana is left with no toy.
			// Giving "all" likewise clears any other user who holds "all".
			if (toys[user] == toy) toys[user] = string.Empty;
		}
		// For an unlisted name, the call only clears the previous holders.
		if (users.Contains(name)) toys[name] = toy;
	}

	public void ClearUsers()
	{
		users.Clear();
		toys.Clear();
	}

	public void ResetToys()
	{
		foreach (string user in users) toys[user] = string.Empty;
	}

	string ToyLabel(string toy)
	{
		if (toy == string.Empty) return I18n.i18n.tr("sin muñeco");
		if (toy == "all") return I18n.i18n.tr("todos los muñecos");
		return gameManager.GetToyName(toy);
	}

	void OnGUI()
	{
		if (!connectionGUI.Facilitator || !connectionGUI.isInRoom()) return;
		connectionGUI.SetGUIScaling();
		// The box grows by 90 for each user, the height of one user's label and two rows of
		// buttons.
		GUI.Box(new Rect(794, 50, 225, 40 + users.Count * 90), I18n.i18n.tr("Usuarios"));
		int y = 80;
		// Loops over a copy of the list, so a change to the list during a button's handler does
		// not break the loop.
		foreach (string user in users.ToArray())
		{
			GUI.Label(new Rect(804, y, 205, 25), user + ": " + ToyLabel(toys[user]));
			// Control names per user let a button be reached by name, for example asignar_ana.
			GUI.SetNextControlName("asignar_" + user);
			if (GUI.Button(new Rect(804, y + 25, 100, 25), I18n.i18n.tr("Asignar")))
				gameManager.AssignToyTo(user);
			GUI.SetNextControlName("elegir_" + user);
			if (GUI.Button(new Rect(909, y + 25, 100, 25), I18n.i18n.tr("Que elija")))
				gameManager.SendRPC("ChooseToy", user);
			GUI.SetNextControlName("todos_" + user);
			if (GUI.Button(new Rect(804, y + 55, 100, 25), I18n.i18n.tr("Todos")))
			{
				SetToyForUser(user, "all");
				gameManager.SendRPC("AssignToy", user, "all");
			}
			GUI.SetNextControlName("expulsar_" + user);
			if (GUI.Button(new Rect(909, y + 55, 100, 25), I18n.i18n.tr("Expulsar")))
				gameManager.SendRPC("Kick", user, I18n.i18n.tr("El terapeuta te ha expulsado de la sala"));
			y += 90;
		}
	}
}
