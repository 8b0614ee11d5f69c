# SketchUp stand-in: the application module (Sketchup), loaded by the host's part
# (stubs/SketchupHost). It holds the active model and the status bar, and offers the actions that
# SketchUp's user would cause (new, quit, ...). Not SketchUp: a plain stand-in so the library runs.
require_relative 'geom'
require_relative 'observers'
require_relative 'model'
require_relative 'timers'
require_relative 'modeling'
require_relative 'appearance'
require_relative 'ui'
require_relative 'app'
require_relative 'view'

module Sketchup
  @app_observers = Observable::List.new
  @status_texts = []

  class << self
    attr_reader :status_texts

    def app_name = 'SketchUp'
    def version = '23.0.397'
    def version_number = 2300000397
    def active_model = @active_model
    def add_observer(observer) = @app_observers.add(observer)
    def remove_observer(observer) = @app_observers.remove(observer)

    # Slot 0 is the prompt, 1 the measurement box's label, 2 its value.
    def set_status_text(text = '', position = 0)
      @status_texts[position] = text
      true
    end

    # The user's File > New.
    def file_new
      @active_model = Model.new
      @app_observers.notify(:onNewModel, @active_model)
      @active_model
    end

    # The user quits: observers hear of it and no model is left.
    def quit
      @app_observers.notify(:onQuit)
      @active_model = nil
    end
  end

  file_new
end
