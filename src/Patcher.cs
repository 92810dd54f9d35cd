/*
 * Adds a missing field to the game's connect panel before the game loads. Patch hands the main
 * module to Apply, which runs each fix and collects one status message per fix; Patch then logs
 * every message. The single fix leaves the module unchanged if the panel type is absent, already
 * has the field, or lacks its source field or a parameterless instance Start.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace LanlaNia.GameUpdatePatcher {

    // Puts back game fields that a newer game no longer declares.
    public static class Patcher {

        /// <summary>
        /// BepInEx passes each assembly named here to Patch.
        /// </summary>
        public static IEnumerable<string> TargetDLLs { get; } = new[] {"assembly_valheim.dll"};

        public static void Patch(AssemblyDefinition assembly) {
            var log = Logger.CreateLogSource("TalmeVik UI Game Update Patcher");

            foreach (string line in Apply(assembly.MainModule)) {
                log.LogInfo(line);
            }
        }

        public static List<string> Apply(ModuleDefinition game) {
            // Each fix returns one status line.
            return new List<string> {ConnectPanelRoot(game)};
        }

        // Adds ConnectPanel.m_root when the game lacks it; Start copies m_connectRoot into it.
        static string ConnectPanelRoot(ModuleDefinition game) {
            var panel = game.GetType("ConnectPanel");
            if (panel == null) return "ConnectPanel.m_root: nothing to do (no ConnectPanel)";
            if (panel.Fields.Any(f => f.Name == "m_root")) return "ConnectPanel.m_root: nothing to do (the game has it)";

            var connectRoot = panel.Fields.FirstOrDefault(f => f.Name == "m_connectRoot");
            var start = panel.Methods.FirstOrDefault(m =>
                m.Name == "Start" && m.HasBody && !m.IsStatic && m.Parameters.Count == 0);

            if (connectRoot == null || start == null) {
                return "ConnectPanel.m_root: not fixed (the game has no m_connectRoot or no Start: a newer change)";
            }

            var root = new FieldDefinition("m_root",
                FieldAttributes.Public | FieldAttributes.NotSerialized, connectRoot.FieldType);
            panel.Fields.Add(root);

            var il = start.Body.GetILProcessor();
            Instruction first = start.Body.Instructions[0];

            // Each instruction is inserted just before Start's original first instruction, so the
            // four run in order ahead of Start's own code: push this as the store target, push
            // this again, load m_connectRoot, store it into m_root.
            il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
            il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
            il.InsertBefore(first, il.Create(OpCodes.Ldfld, connectRoot));
            il.InsertBefore(first, il.Create(OpCodes.Stfld, root));

            return "ConnectPanel.m_root: put back (it follows m_connectRoot)";
        }
    }
}
