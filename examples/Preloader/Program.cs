// Does the host's part: patches a target dll in memory, loads it and runs ConnectPanel.Start.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LanlaNia.GameUpdatePatcher;
using Mono.Cecil;

// Only the file name from args[0] is matched against the patcher's targets.
string name = Path.GetFileName(args[0]);
if (!Patcher.TargetDLLs.Contains(name)) {
    Console.WriteLine($"{name} is not a target of the patcher");
    return;
}

var assembly = AssemblyDefinition.ReadAssembly(args[0]);
Patcher.Patch(assembly);
// The patched assembly is written to memory and loaded from those bytes, so the file on disk is
// not rewritten.
var patched = new MemoryStream();
assembly.Write(patched);

var panelType = Assembly.Load(patched.ToArray()).GetType("ConnectPanel");
object panel = Activator.CreateInstance(panelType);
// Start then copies this value into m_root, which the patch adds.
panelType.GetField("m_connectRoot").SetValue(panel, "the connect root");
panelType.GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
Console.WriteLine($"m_root: {panelType.GetField("m_root").GetValue(panel)}");
