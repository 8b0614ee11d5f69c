/*
 * Wraps a Ruby menu object and forwards item, separator and submenu calls to it through
 * RubyApi.rb_funcallv.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.UI;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;
public class Menu : RubyInstance, IMenu
{
    public Menu(RubyValue value) : base(value) { }

    public void AddItem(ICommand command)
    {
        RubyApi.rb_funcallv(RubyApi.Do, Value, "add_item", ((IRubyInstance)command).Value);
        // The handle is never freed, so the command stays reachable for the process lifetime.
        GCHandle.Alloc(command);
    }

    public void AddSeparator() 
        => RubyApi.rb_funcallv(RubyApi.Do, Value, "add_separator");

    /// <summary>
    /// Each call wraps the returned Ruby submenu in a new Menu.
    /// </summary>
    public IMenu AddSubmenu(string title) 
        => new Menu(RubyApi.rb_funcallv(RubyApi.Do, Value, "add_submenu", title));
}
