# SketchUp stand-in: materials, textures, layers, scenes, shadows, options and selection.
# This file holds colours, materials, textures, image reps and the selection; layers and folders
# are in appearance_layers.rb, scenes, shadows and options in appearance_scenes.rb.
require_relative 'appearance_layers'
require_relative 'appearance_scenes'

module Sketchup
  # Channels are 0..255; alpha is 255 unless given.
  class Color
    attr_reader :red, :green, :blue, :alpha

    def initialize(red = 0, green = 0, blue = 0, alpha = 255)
      red, green, blue, alpha = red.to_a if red.respond_to?(:to_a)
      @red, @green, @blue, @alpha = [red, green, blue, alpha || 255].map { |v| v.to_i.clamp(0, 255) }
    end

    def to_a = [@red, @green, @blue, @alpha]
  end

  # The pixels of a picture, read from an uncompressed 24- or 32-bit BMP file (rows bottom up,
  # blue-green-red, each row padded to four bytes) and written back as one.
  class ImageRep
    attr_reader :width, :height, :bits_per_pixel, :row_padding, :data

    def load_file(path)
      bytes = File.binread(path)
      offset, = bytes.unpack('@10V')
      @width, @file_height, _planes, @bits_per_pixel, compression = bytes.unpack('@18l<l<vvV')
      unless bytes.start_with?('BM') && [24, 32].include?(@bits_per_pixel) && compression.zero?
        raise ArgumentError, "#{path} is not an uncompressed 24 or 32-bit BMP image"
      end
      @height = @file_height.abs
      @row_padding = -row_bytes % 4
      @data = bytes.byteslice(offset, (row_bytes + @row_padding) * @height)
      self
    end

    def save_file(path)
      header = ['BM', 54 + @data.bytesize, 0, 54, 40, @width, @file_height, 1, @bits_per_pixel, 0,
                @data.bytesize, 2835, 2835, 0, 0].pack('a2V4l<2v2V2l<2V2')
      File.binwrite(path, header + @data)
      true
    end

    # Each pixel's channels as the file holds them: blue, green, red (, alpha).
    def pixels
      stride = row_bytes + @row_padding
      rows = (0...@height).map { |y| @data.byteslice(y * stride, row_bytes).unpack('C*') }
      rows.flat_map { |row| row.each_slice(@bits_per_pixel / 8).to_a }
    end

    private

    def row_bytes = @width * @bits_per_pixel / 8
  end

  # A material's picture. Its size is in inches, one inch a pixel until set.
  class Texture < Entity
    attr_reader :filename, :width, :height

    def initialize(material, filename)
      super(material.model, material)
      @filename = filename
      @image = ImageRep.new.load_file(filename)
      @width = @image.width.to_f
      @height = @image.height.to_f
    end

    def image_width = @image.width
    def image_height = @image.height

    # A width alone keeps the picture's proportions.
    def size=(size)
      @width, @height = Array(size).map(&:to_f)
      @height ||= @width * @image.height / @image.width
    end

    def average_color
      blue, green, red, alpha = @image.pixels.transpose.map { |c| (c.sum.to_f / c.size).round }
      Color.new(red, green, blue, alpha)
    end

    # The stand-in keeps the picture's own colours, colorized or not.
    def image_rep(_colorize = false) = @image.dup
    def write(path, _colorize = false) = @image.save_file(path)
  end

  class Material < Entity
    attr_reader :name, :alpha, :colorize_type, :texture

    def initialize(materials, name)
      super(materials.model, materials)
      @materials = materials
      @name = name
      @alpha = 1.0
      @colorize_type = 0
    end

    # Built-in materials are named in brackets; the user sees the name without them.
    def display_name = @name.delete_prefix('[').delete_suffix(']')

    # A textured material shows its picture's average colour until a colour is given, which then
    # colorizes the picture.
    def color = @color || @texture&.average_color || Color.new(255, 255, 255)
    def materialType = @texture ? (@color ? 2 : 1) : 0
    def use_alpha? = @alpha < 1.0

    # Hue, lightness and saturation of the colour less those of the picture's own colour.
    def colorize_deltas
      hls(color).zip(hls(@texture&.average_color || color)).map { |a, b| a - b }
    end

    def color=(color)
      change { @color = Color.new(color) }
    end

    def alpha=(alpha)
      change { @alpha = alpha.to_f.clamp(0.0, 1.0) }
    end

    def colorize_type=(type)
      change { @colorize_type = type.to_i }
    end

    # A file name loads that picture; nil takes the texture off and keeps the colour shown.
    def texture=(file)
      texture = file && Texture.new(self, file)
      change { @color, @texture = (texture ? nil : color), texture }
    end

    def state = [@color, @alpha, @colorize_type, @texture]

    def state=(state)
      @color, @alpha, @colorize_type, @texture = state
    end

    private

    def change
      before = state
      yield
      @materials.material_changed(self, before)
    end

    def hls(color)
      rgb = color.to_a.first(3).map { |v| v / 255.0 }
      max, min = rgb.minmax.reverse
      light = (max + min) / 2
      span = max - min
      return [0.0, light, 0.0] if span.zero?
      r, g, b = rgb
      hue = if max == r then (g - b) / span % 6
            elsif max == g then (b - r) / span + 2
            else (r - g) / span + 4
            end
      [hue * 60, light, span / (light > 0.5 ? 2 - max - min : max + min)]
    end
  end

  class Materials < Entity
    include Collection
    attr_reader :current

    def initialize(model)
      super(model)
      @items = []
      @undo = []
      @redo = []
    end


    # A name in use gets the first free number after it.
    def add(name)
      name = (1..).lazy.map { |i| "#{name}#{i}" }.find { |n| !self[n] } if self[name]
      material = Material.new(self, name)
      @items << material
      observers.notify(:onMaterialAdd, self, material)
      material
    end

    def remove(material)
      return false unless to_a.include?(material)
      self.current = nil if @current == material
      material.erase_entity
      observers.notify(:onMaterialRemove, self, material)
      true
    end

    def current=(material)
      @current = material
      observers.notify(:onMaterialSetCurrent, self, material)
    end

    # Each change of a material's properties can be undone by the user.
    def material_changed(material, before)
      @undo << [material, before]
      @redo.clear
      observers.notify(:onMaterialChange, self, material)
    end

    # The user's Edit > Undo and Edit > Redo of material changes.
    def undo = step(@undo, @redo)
    def redo = step(@redo, @undo)

    private

    def step(from, to)
      return false if from.empty?
      material, state = from.pop
      to << [material, material.state]
      material.state = state
      observers.notify(:onMaterialUndoRedo, self, material)
      true
    end
  end

  # SketchUp tells one entity added as such and several at once as a bulk change. A removal is
  # told as onSelectedRemoved: the name SketchUp really calls instead of onSelectionRemoved.
  class Selection
    include Observable
    include Collection
    attr_reader :model

    def initialize(model)
      @model = model
      @items = []
    end

    def empty? = to_a.empty?

    def add(*entities)
      added = entities.flatten.uniq - to_a
      @items.concat(added)
      tell(added, :onSelectionAdded)
    end

    def remove(*entities)
      removed = entities.flatten & to_a
      @items -= removed
      tell(removed, :onSelectedRemoved)
    end

    # Each entity given flips between selected and not.
    def toggle(*entities)
      flipped = entities.flatten.uniq
      @items = (to_a - flipped) + (flipped - to_a)
      observers.notify(:onSelectionBulkChange, self) unless flipped.empty?
      flipped.size
    end

    def clear
      return if empty?
      @items = []
      observers.notify(:onSelectionCleared, self)
    end

    private

    def tell(changed, single)
      if changed.one? then observers.notify(single, self, changed[0])
      elsif changed.any? then observers.notify(:onSelectionBulkChange, self)
      end
      changed.size
    end
  end

  class Model
    def materials = @materials ||= Materials.new(self)
    def selection = @selection ||= Selection.new(self)
  end
end
