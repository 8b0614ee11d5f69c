# SketchUp stand-in part: layers (tags) and the folders that hold them, with the events the model's
# layers observers hear. Layer0 is the default layer.
module Sketchup
  class Layer < Entity
    attr_reader :folder

    # A removed layer is gone for the plug-in as in SketchUp: reading it raises.
    def name
      raise TypeError, 'reference to deleted Layer' if deleted?
      @name
    end

    def name=(name)
      @name = name
      model.layers.observers.notify(:onLayerChanged, model.layers, self)
    end

    def visible=(visible)
      @visible = visible
      model.layers.observers.notify(:onLayerChanged, model.layers, self)
    end

    def folder=(folder)
      @folder = folder
      model.layers.observers.notify(:onParentFolderChanged, model.layers, self)
    end

    # Layers compare by name; nil (no tag) stands for the default layer.
    def <=>(other)
      return nil unless other.nil? || other.is_a?(Layer)
      name <=> (other || model.layers[0]).name
    end
  end

  class LayerFolder < Entity
    attr_reader :name, :folder

    def initialize(layers, name, folder = nil)
      super(layers.model)
      @layers = layers
      @name = name
      @folder = folder
      @visible = true
    end

    def visible? = @visible
    def folders = @layers.all_folders.select { |f| f.folder == self }
    def layers = @layers.select { |l| l.folder == self }
    def add_folder(name) = @layers.add_folder(name, self)

    def name=(name)
      @name = name
      @layers.observers.notify(:onLayerFolderChanged, @layers, self)
    end

    def visible=(visible)
      @visible = visible
      @layers.observers.notify(:onLayerFolderChanged, @layers, self)
    end

    def folder=(folder)
      @folder = folder
      @layers.observers.notify(:onParentFolderChanged, @layers, self)
    end
  end

  class Layers
    # A name in use gives the layer that has it.
    def add(name)
      return self[name] if self[name]
      layer = Layer.new(model, name)
      @items << layer
      observers.notify(:onLayerAdded, self, layer)
      layer
    end

    # What was on the layer goes to the default layer. Once only the default layer is left, all
    # layers have been removed.
    def remove(layer)
      return false if layer == self[0] || !to_a.include?(layer)
      model.entities.each { |e| e.layer = nil if e.layer == layer }
      model.active_layer = nil if model.active_layer == layer
      layer.erase_entity
      observers.notify(:onLayerRemoved, self, layer)
      observers.notify(:onRemoveAllLayers, self) if length == 1
      true
    end

    def all_folders = (@folders ||= []).reject(&:deleted?)

    def add_folder(name, parent = nil)
      folder = LayerFolder.new(self, name, parent)
      (@folders ||= []) << folder
      observers.notify(:onLayerFolderAdded, self, folder)
      folder
    end

    # What the folder held moves up to the folder that held it.
    def remove_folder(folder)
      return false unless all_folders.include?(folder)
      (folder.layers + folder.folders).each { |item| item.folder = folder.folder }
      folder.erase_entity
      observers.notify(:onLayerFolderRemoved, self, folder)
      true
    end
  end

  class Model
    def active_layer = @active_layer || layers[0]

    def active_layer=(layer)
      @active_layer = layer
      layers.observers.notify(:onCurrentLayerChanged, layers, active_layer)
    end
  end
end
