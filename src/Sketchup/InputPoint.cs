/*
 * Wraps a host input point, forwarding each member to the Ruby method of the matching name and
 * converting points and transformations to GlmSharp types. Entity results go through
 * Entity.Create. Other wrapper arguments are unwrapped by casting to IRubyInstance, so they must
 * be Ruby-backed implementations.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Geom;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

public class InputPoint : RubyInstance, IInputPoint
{
    public InputPoint(RubyValue value) : base(value) {}
    
    public bool NeedsDisplay => (bool) rb_funcallv(Do, Value, "display?");
    
    /// <summary>
    /// A nil result becomes null, and an entity that is not an edge makes the cast throw.
    /// </summary>
    public IEdge Edge => (IEdge) Entity.Create(rb_funcallv(Do, Value, "edge"));
    
    public IFace Face => (IFace) Entity.Create(rb_funcallv(Do, Value, "face"));
    
    public dvec3 Position => Point3D.ToDvec(rb_funcallv(Do, Value, "position"));
    
    public string ToolTip => (string) rb_funcallv(Do, Value, "tooltip");
    
    public dmat4 Transformation => Geom.Transformation.ToMat(rb_funcallv(Do, Value, "transformation"));
    
    public bool IsValid => (bool) rb_funcallv(Do, Value, "valid?");
    
    /// <summary>
    /// Returned as IEntity, with its wrapper type chosen by Entity.Create.
    /// </summary>
    public IEntity Vertex => Entity.Create(rb_funcallv(Do, Value, "vertex"));
    
    public void Clear()
    {
        rb_funcallv(Do, Value, "clear");
    }

    public void CopyFrom(IInputPoint source)
    {
        rb_funcallv(Do, Value, "copy!", ((IRubyInstance) source).Value);
    }

    public int DegreesOfFreedom()
    {
        return (int) rb_funcallv(Do, Value, "degrees_of_freedom");
    }

    public int Depth()
    {
        return (int) rb_funcallv(Do, Value, "depth");
    }

    public void Draw(IView view)
    {
        rb_funcallv(Do, Value, "draw", ((IRubyInstance) view).Value);
    }

    public bool Pick(IView view, int x, int y, IInputPoint other)
    {
        // A null other selects the three-argument form of the Ruby pick call.
        if (other == null) return (bool) rb_funcallv(Do, Value, "pick", ((IRubyInstance) view).Value, x, y);
        return (bool) rb_funcallv(Do, Value, "pick", ((IRubyInstance) view).Value, x, y, ((IRubyInstance) other).Value);
    }

    public void Initialize(dvec3 point)
    {
        // Re-runs Ruby initialize on this existing object with the converted point.
        rb_funcallv(Do, Value, "initialize", Point3D.ToRuby(point));
    }
}
