# SketchUp stand-in: the UI module (commands, toolbars, menus, message boxes, cursors). The
# user's clicks, right-clicks and message box answers are host-side actions a run plays.
MF_ENABLED = 0
MF_GRAYED = 1
MF_CHECKED = 8
MB_OK = 0
IDOK, IDCANCEL, IDABORT, IDRETRY, IDIGNORE, IDYES, IDNO = 1, 2, 3, 4, 5, 6, 7

module UI
  # A command runs its block on each click; its validation proc gives its state (MF_...).
  class Command
    attr_accessor :menu_text, :status_bar_text, :tooltip, :small_icon, :large_icon

    def initialize(menu_text, &block)
      @menu_text = menu_text
      @block = block
      @status_bar_text = @tooltip = @small_icon = @large_icon = ''
      UI.commands << self
    end

    def set_validation_proc(&block)
      @validation = block
      self
    end

    # The host asks the state before it shows the command's button or menu item.
    def state = @validation ? @validation.call : MF_ENABLED

    # The user clicks the command's button or menu item; a grayed one does nothing.
    def click = (state.to_i & MF_GRAYED).zero? ? @block.call : nil
  end

  # What toolbars and menus hold: commands, separators and (in menus) submenus.
  module Items
    def items = @items ||= []

    def add_separator
      items << :separator
      nil
    end

    # The lines the user sees: each command's text, a submenu's title, '-' for a separator.
    def texts = items.map { |i| i == :separator ? '-' : i.menu_text }

    # The user clicks the command shown as `text`.
    def click(text) = items.find { |i| i.is_a?(Command) && i.menu_text == text }.click
  end

  class Toolbar
    include Items
    attr_reader :name, :states

    def initialize(name)
      @name = name
      @visible = false
      @states = {}
      UI.toolbars[name] = self
    end

    def add_item(command)
      items << command
      self
    end

    def show = @visible = @shown = true
    def hide = @visible = false
    # Brings the toolbar back if it had been shown before.
    def restore = @visible = !!@shown
    def visible? = @visible

    # Asks each command for the state its button is drawn with.
    def refresh = @states = items.grep(Command).to_h { |c| [c.menu_text, c.state] }
  end

  MENU_NAMES = %w[File Edit View Camera Draw Tools Window Extensions Help].freeze
  @commands = []
  @toolbars = {}
  @menus = {}
  @context_menu_handlers = []
  @messages = []
  @answers = []
  @cursors = {}

  class << self
    # The commands and toolbars made, the texts message boxes showed, the buttons the user will
    # close the coming boxes with (in order), the cursors made and the one shown.
    attr_reader :commands, :toolbars, :messages, :answers, :cursors, :cursor

    def toolbar(name) = toolbars[name] || Toolbar.new(name)

    # The host redraws the shown toolbars, asking each command's validation for its state.
    def refresh_toolbars
      toolbars.each_value { |t| t.refresh if t.visible? }
      nil
    end

    # One of SketchUp's top menus; "Plugins" is the old name of "Extensions".
    def menu(name = 'Extensions')
      name = 'Extensions' if name == 'Plugins'
      raise ArgumentError, "no menu named #{name}" unless MENU_NAMES.include?(name)
      @menus[name] ||= Sketchup::Menu.new(name)
    end

    def add_context_menu_handler(&block)
      @context_menu_handlers << block
      @context_menu_handlers.size
    end

    # The user right-clicks: each handler fills the fresh context menu, which the host shows.
    def right_click
      menu = Sketchup::Menu.new('Context')
      @context_menu_handlers.each { |handler| handler.call(menu) }
      menu
    end

    def messagebox(message, _type = MB_OK)
      messages << message.to_s
      answers.shift || IDOK
    end

    # Each call makes a new cursor of the image file, with its hotspot.
    def create_cursor(path, hot_x, hot_y)
      id = @cursors.size + 1
      @cursors[id] = { path: path, hotspot: [hot_x, hot_y] }
      id
    end

    def set_cursor(id)
      @cursor = id
      true
    end
  end
end

module Sketchup
  class Menu
    include UI::Items
    attr_reader :menu_text

    def initialize(title) = @menu_text = title

    def add_item(command)
      items << command
      items.size
    end

    def add_submenu(title) = Menu.new(title).tap { |menu| items << menu }
  end
end
