/*
 * Runs before the terminal parses player input and answers "scan", "bounty" and "bounties" with
 * bounty text, passing all other input on to the game. A bare bounty command shows the full board.
 * One followed by a moon name prefix shows that moon's synced bounty. If the prefix is too short
 * or matches no moon or more than one, the input falls through to the game's normal parsing.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LethalBounty.Patches
{
	[HarmonyPatch(typeof(Terminal))]
	public static class TerminalPatch
	{
		[HarmonyPatch("ParsePlayerSentence")]
		[HarmonyPrefix]
		private static bool ParsePlayerSentencePrefix(
			Terminal __instance,
			ref TerminalNode __result)
		{
			if (__instance == null)
			{
				return true;
			}

			// The last textAdded characters are what the player just typed; for example, a screen
			// ending in "Bounty Ass" with textAdded 10 gives "bounty ass".
			string text = __instance.screenText.text.Substring(
				__instance.screenText.text.Length - __instance.textAdded
			).Trim().ToLower();

			// Scan command
			if (text == "scan")
			{
				TerminalNode scanNode =
					ScriptableObject.CreateInstance<TerminalNode>();

				scanNode.displayText =
					BountyManager.GetBountyScanText();

				scanNode.clearPreviousText = true;

				__result = scanNode;

				// Returning false skips the game's own parser and shows __result instead.
				return false;
			}

			// One moon's bounty, matched by name or prefix after the command word
			MoonBountySyncData? moonBounty =
				text.StartsWith("bounty ") || text.StartsWith("bounties ")
					? FindBountyFromCommand(text.Substring(text.IndexOf(' ')))
					: null;

			// Bounty board command
			if (text != "bounties" && text != "bounty" && moonBounty == null)
			{
				return true;
			}

			var node =
				ScriptableObject.CreateInstance<TerminalNode>();

			node.displayText = moonBounty != null
				? BuildMoonBountyText(moonBounty)
				: BountyManager.GetBountyBoardText();

			node.clearPreviousText = true;

			__result = node;

			return false;
		}

		/// <summary>
		/// Needs at least 3 characters and exactly one synced moon whose lowercase name starts with
		/// them; a prefix shared by two moons returns null.
		/// </summary>
		private static MoonBountySyncData? FindBountyFromCommand(string command)
		{
			if (string.IsNullOrWhiteSpace(command))
			{
				return null;
			}

			command = command.Trim().ToLower();

			if (command.Length < 3)
			{
				return null;
			}

			if (BountyNetworking.SyncedBoard == null ||
				BountyNetworking.SyncedBoard.Moons == null)
			{
				return null;
			}

			List<MoonBountySyncData> matches =
				BountyNetworking.SyncedBoard.Moons
					.Where(x =>
						x != null &&
						!string.IsNullOrWhiteSpace(x.MoonName) &&
						x.MoonName.ToLower().StartsWith(command))
					.ToList();

			if (matches.Count != 1)
			{
				return null;
			}

			return matches[0];
		}

		/// <summary>
		/// Assassination shows only the first target and the reward multiplier; the other types
		/// list every target and the bounty power, and both add threats when there are any.
		/// </summary>
		private static string BuildMoonBountyText(MoonBountySyncData bounty)
		{
			BountyType type = (BountyType)bounty.BountyType;

			string text =
				"\n\n=== " +
				GetBountyTypeName(type) +
				" ===\n";

			if (bounty.Targets == null || bounty.Targets.Count == 0)
			{
				text += "No valid bounty targets.\n";
				return text;
			}

			// Assassination has special formatting
			if (type == BountyType.Assassination)
			{
				text += "\nTARGET:\n";

				text += bounty.Targets[0] + "\n";

				// The 0.## format drops trailing zeros, so 1.50 shows as x1.5 and 2 as x2.
				text += $"Reward: x{bounty.AssassinationMultiplier:0.##} value\n";

				if (bounty.Threats != null &&
					bounty.Threats.Count > 0)
				{
					text += "\nTHREATS:\n";

					foreach (string threat in bounty.Threats)
					{
						text += threat + "\n";
					}
				}

				return text;
			}

			// Standard bounties
			foreach (string target in bounty.Targets)
			{
				text += target + "\n";
			}

			text +=
				$"\nBounty Power: {bounty.BountyPower:0.##}\n";

			if (bounty.Threats != null &&
				bounty.Threats.Count > 0)
			{
				text += "\nTHREATS:\n";

				foreach (string threat in bounty.Threats)
				{
					text += threat + "\n";
				}
			}

			return text;
		}

		private static string GetBountyTypeName(BountyType type)
		{
			switch (type)
			{
				case BountyType.Indoor:
					return "INDOOR BOUNTY";

				case BountyType.Outdoor:
					return "OUTDOOR BOUNTY";

				case BountyType.Daytime:
					return "DAYTIME BOUNTY";

				case BountyType.Assassination:
					return "ASSASSINATION";

				// Covers synced integers that match no BountyType member.
				default:
					return "BOUNTY";
			}
		}
	}
}
