using Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;
using static SketchupApi.Tests.RubyThread;

namespace SketchupApi.Tests;

public class ApplicationTests
{
    [Fact]
    public void AppInfoComesFromTheHost() => Run(() =>
    {
        var sketchup = new Sketchup();

        Assert.Equal((string)Eval("Sketchup.app_name + ' ' + Sketchup.version"), sketchup.Version);
        Assert.Equal((long)Eval("Sketchup.version_number"), ((Eltador.Sketchup.SketchupApi.Sketchup.ISketchup)sketchup).VersionNumber);
        Assert.Equal((long)Eval("Sketchup.active_model.definitions.object_id"), sketchup.ActiveModel.UniqueId);

        Eval("Sketchup.quit");
        Assert.Null(sketchup.ActiveModel);
    });

    [Fact]
    public void StatusAndMeasurementTextsFillTheHostsSlots() => Run(() =>
    {
        var sketchup = new Sketchup();

        sketchup.SetStatusText("Pick a point");
        sketchup.SetVcbText("Length", "12 mm");

        Assert.Equal("Pick a point", (string)Eval("Sketchup.status_texts[0]"));
        Assert.Equal("Length", (string)Eval("Sketchup.status_texts[1]"));
        Assert.Equal("12 mm", (string)Eval("Sketchup.status_texts[2]"));
    });
}
