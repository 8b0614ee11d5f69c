using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.UI;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;
public class Menu : Ruby.RubyInstance, IMenu
{
    public Menu(RubyValue value) : base(value) { }

    public void AddItem(ICommand command)
    {
        RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"add_item", ((IRubyInstance)command).Value);
        // The handle is never freed, so the command stays rooted for the process lifetime and the
        // host can still invoke it later.
        GCHandle.Alloc(command);
    }

    public void AddSeparator() 
        => RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"add_separator");

    /// <summary>
    /// Each call wraps the returned submenu in a new Menu.
    /// </summary>
    public IMenu AddSubmenu(string title) 
        => new Menu(RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"add_submenu", (RubyValue)title));
}
