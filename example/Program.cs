using System;
using System.Threading;
using Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

// Plays the host: boots Ruby and the SketchUp stand-in on one thread with a large stack, then
// uses the library there as a plug-in would.
var thread = new Thread(() =>
{
    SketchupHost.Host.Boot();

    ISketchup sketchup = new Sketchup();
    Console.WriteLine(sketchup.Version);

    var entities = sketchup.ActiveModel.Entities;
    entities.ClearAndAddFaces([new dvec3(0, 0, 0), new dvec3(1, 0, 0), new dvec3(0, 1, 0), new dvec3(1, 1, 1)],
        [0, 1, 2, 1, 3, 2]);

    IFace face = null;
    foreach (var entity in entities.ToArray())
    {
        Console.WriteLine($"{entity.GetType().Name,-6} {entity.Id}");
        face ??= entity as IFace;
    }

    Console.WriteLine($"Normal of face {face.Id}: {face.Normal}");
}, 64 * 1024 * 1024);
thread.Start();
thread.Join();
