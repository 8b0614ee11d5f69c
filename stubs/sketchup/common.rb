# SketchUp stand-in part: the Common module of another plug-in (a scattering plug-in), loaded later
# than the SketchUp stand-in, as SketchUp loads plug-ins one after another. It keeps the instances
# each plug-in scatters, per model (the model's definitions entityID) and definition, and tells its
# observers when they change.
module Common
  @render_instances = {}
  @observers = []

  class << self
    # { model id => { plug-in name => { definition => [{ transformation: ... }, ...] } } }
    attr_reader :render_instances

    def add_observer(observer)
      @observers << observer
      true
    end

    # A plug-in scatters a definition over a model: one instance a transformation.
    def scatter(model, plugin, definition, transformations)
      model_id = model.definitions.entityID
      plugins = @render_instances[model_id] ||= {}
      (plugins[plugin] ||= {})[definition] = transformations.map { |t| { transformation: Geom::Transformation.new(t) } }
      on_render_instances_updated(model_id, plugin, definition)
    end

    def on_render_instances_updated(model_id, plugin, definition)
      @observers.each { |o| o.on_render_instances_updated(model_id, plugin, definition) }
      nil
    end
  end
end
