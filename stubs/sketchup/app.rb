# SketchUp stand-in: application-level parts (opening files, the host's start-up and model
# activation) and Length, formatted in the active model's units.
module Sketchup
  module Observable
    class List
      def to_a = @observers.dup
    end
  end

  class Model
    # The model's "UnitsOptions": LengthUnit 0 inches, 1 feet, 2 mm, 3 cm, 4 m; LengthPrecision
    # is the number of decimals shown.
    def units_options = @units_options ||= { 'LengthUnit' => 0, 'LengthPrecision' => 1 }
  end

  class << self
    # The user opens a file: it becomes the active model. False when there is no such file.
    def open_file(path)
      return false unless File.file?(path)
      @active_model = Model.new(File.expand_path(path))
      @app_observers.notify(:onOpenModel, @active_model)
      true
    end

    # The user brings the window of an open model to the front (SketchUp on Mac keeps several).
    def activate_model(model)
      @active_model = model
      @app_observers.notify(:onActivateModel, model)
      model
    end

    # SketchUp starts: extensions are loaded first, then the start-up model is made (a new one, or
    # the file SketchUp was started with). Only app observers whose
    # expectsStartupModelNotifications answers true hear of that model.
    def start_up(path = nil)
      opened = path && File.file?(path)
      @active_model = Model.new(opened ? File.expand_path(path) : '')
      event = opened ? :onOpenModel : :onNewModel
      @app_observers.to_a.each do |o|
        next unless o.respond_to?(:expectsStartupModelNotifications) && o.expectsStartupModelNotifications
        o.__send__(event, @active_model) if o.respond_to?(event)
      end
      @active_model
    end
  end
end

# A length in inches. SketchUp's is a Float that cannot be made with new; this plain one can.
class Length
  # Per LengthUnit: the unit's size in inches and its sign.
  UNITS = { 0 => [1.0, '"'], 1 => [12.0, "'"], 2 => [1 / 25.4, 'mm'], 3 => [1 / 2.54, 'cm'], 4 => [1 / 0.0254, 'm'] }.freeze

  def initialize(inches) = @inches = inches.to_f
  def to_f = @inches

  # Decimal, in the active model's unit and precision; "~ " marks a rounded value, as SketchUp does.
  def to_s
    options = Sketchup.active_model.units_options
    size, sign = UNITS.fetch(options['LengthUnit'])
    value = @inches / size
    text = format("%.#{options['LengthPrecision']}f", value)
    "#{'~ ' if (text.to_f - value).abs > 1e-9}#{text}#{sign}"
  end
end
