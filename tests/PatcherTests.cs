/*
 * Tests the patcher against the game assembly. One test runs Patch, checks its console log, then
 * loads the patched bytes and shows Start copying m_connectRoot into m_root. The other gives Apply
 * freshly read modules that lack ConnectPanel, already have m_root, or lack Start or
 * m_connectRoot, and checks the single message it returns and that nothing is added.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LanlaNia.GameUpdatePatcher;
using Mono.Cecil;
using Xunit;

public class PatcherTests {

    static readonly string game = typeof(ConnectPanel).Assembly.Location;

    [Fact]
    public void PatchLogsTheFixAndStartFillsRoot() {
        Assert.Contains(Path.GetFileName(game), Patcher.TargetDLLs);
        var assembly = AssemblyDefinition.ReadAssembly(game);
        var log = new StringWriter();
        // Redirects the process-wide console, where the log source writes, so the message can be
        // asserted.
        Console.SetOut(log);
        Patcher.Patch(assembly);
        Assert.Contains("ConnectPanel.m_root: put back", log.ToString());

        var patched = new MemoryStream();
        assembly.Write(patched);
        var panelType = Assembly.Load(patched.ToArray()).GetType("ConnectPanel");
        // A fresh object lets Assert.Same prove that the reference itself was copied.
        object panel = Activator.CreateInstance(panelType), root = new object();
        panelType.GetField("m_connectRoot").SetValue(panel, root);
        panelType.GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
        Assert.Same(root, panelType.GetField("m_root").GetValue(panel));
    }

    [Fact]
    public void ApplyLeavesTheModuleUnchangedWhenItCannotFix() {
        var module = ModuleDefinition.ReadModule(game);
        module.Types.Remove(module.GetType("ConnectPanel"));
        Assert.Equal(new[] {"ConnectPanel.m_root: nothing to do (no ConnectPanel)"}, Patcher.Apply(module));

        module = ModuleDefinition.ReadModule(game);
        // The first Apply adds m_root, so the second finds it and must leave Start's instructions
        // as they were.
        Patcher.Apply(module);
        var start = module.GetType("ConnectPanel").Methods.Single(m => m.Name == "Start").Body.Instructions;
        int count = start.Count;
        Assert.Equal(new[] {"ConnectPanel.m_root: nothing to do (the game has it)"}, Patcher.Apply(module));
        Assert.Equal(count, start.Count);

        foreach (string missing in new[] {"Start", "m_connectRoot"}) {
            module = ModuleDefinition.ReadModule(game);
            var panel = module.GetType("ConnectPanel");
            panel.Methods.Remove(panel.Methods.SingleOrDefault(m => m.Name == missing));
            panel.Fields.Remove(panel.Fields.SingleOrDefault(f => f.Name == missing));
            Assert.StartsWith("ConnectPanel.m_root: not fixed", Patcher.Apply(module).Single());
            Assert.DoesNotContain(panel.Fields, f => f.Name == "m_root");
        }
    }
}
