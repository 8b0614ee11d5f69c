# SketchUp stand-in: the model and its entities (faces, edges, groups, components, images, layers),
# kept in memory. Geometry is computed from the points given; lengths are inches.
module Sketchup
  class Entity
    include Observable
    @@last_id = 0

    attr_reader :model, :parent

    def initialize(model, parent = model)
      @model = model
      @parent = parent
      @entityID = (@@last_id += 1)
      @deleted = false
      model&.register(self)
    end

    def entityID = @entityID
    def deleted? = @deleted
    def valid? = !@deleted

    # Marks the entity erased and tells its observers; the collection that holds it is told by
    # the caller.
    def erase_entity
      return if @deleted
      @deleted = true
      observers.notify(:onEraseEntity, self)
    end

    def changed
      observers.notify(:onChangeEntity, self)
      @parent_entities&.observers&.notify(:onElementModified, @parent_entities, self)
    end
  end

  class Drawingelement < Entity
    attr_reader :material
    attr_accessor :parent_entities

    def initialize(entities)
      @parent_entities = entities
      super(entities.model, entities.parent)
    end

    def visible? = !@hidden
    def hidden=(value)
      @hidden = value
      changed
    end
    def layer = @layer || model.layers[0]
    def layer=(layer)
      @layer = layer
      changed
    end
    def material=(material)
      @material = material
      changed
    end
    def erase! = @parent_entities.erase_entities(self)
  end

  class Edge < Drawingelement
    attr_reader :start, :end

    def initialize(entities, start_point, end_point)
      super(entities)
      @start = start_point
      @end = end_point
      @faces = []
    end

    def vertices = [@start, @end]
    def connects?(a, b) = [@start, @end] == [a, b] || [@start, @end] == [b, a]
    def faces = @faces.reject(&:deleted?)
    def bounds = Geom::BoundingBox.new.add(@start, @end)
  end

  class Face < Drawingelement
    attr_reader :vertices, :edges
    attr_accessor :back_material

    def initialize(entities, points, edges)
      super(entities)
      @vertices = points
      @edges = edges
      edges.each { |e| e.instance_variable_get(:@faces) << self }
    end

    # Newell's method, so any planar polygon gets its normal from its own points.
    def normal
      n = [0.0, 0.0, 0.0]
      @vertices.each_with_index do |a, i|
        b = @vertices[(i + 1) % @vertices.size]
        n[0] += (a.y - b.y) * (a.z + b.z)
        n[1] += (a.z - b.z) * (a.x + b.x)
        n[2] += (a.x - b.x) * (a.y + b.y)
      end
      Geom::Vector3d.new(*n).normalize
    end

    def bounds = Geom::BoundingBox.new.add(@vertices)
  end

  # A host collection: its live members in order, by index or by name.
  module Collection
    include Enumerable

    def to_a = @items.reject(&:deleted?)
    def each(&block) = to_a.each(&block)
    def length = to_a.length
    def [](key) = key.is_a?(Integer) ? to_a[key] : to_a.find { |e| e.name == key }
    def at(index) = to_a[index]
  end

  class Entities
    include Observable
    include Collection

    attr_reader :model, :parent

    def initialize(model, parent)
      @model = model
      @parent = parent
      @items = []
    end

    alias size length

    def add_entity(entity)
      @items << entity
      observers.notify(:onElementAdded, self, entity)
      entity
    end

    def add_line(start_point, end_point)
      edge(Geom::Point3d.new(*start_point.to_a), Geom::Point3d.new(*end_point.to_a))
    end

    def add_face(*points)
      points = points[0] if points.size == 1 && points[0][0].respond_to?(:to_a)
      points = points.map { |p| Geom::Point3d.new(*p.to_a) }
      edges = points.each_with_index.map { |p, i| edge(p, points[(i + 1) % points.size]) }
      add_entity(Face.new(self, points, edges))
    end

    # Each polygon of the mesh becomes a face; faces share the edges between common points.
    def add_faces_from_mesh(mesh, _smooth = 0, material = nil, back_material = nil)
      mesh.polygons.each do |polygon|
        face = add_face(polygon.map { |i| mesh.point_at(i) })
        face.material = material if material
        face.back_material = back_material if back_material
      end
      mesh.polygons.size
    end

    def clear!
      erase_entities(to_a)
      true
    end

    def erase_entities(*entities)
      entities.flatten.each do |e|
        e.erase_entity
        observers.notify(:onElementRemoved, self, e.entityID)
      end
      observers.notify(:onEraseEntities, self)
      nil
    end

    def add_group = add_entity(Group.new(self, model.definitions.add_group))

    def add_instance(definition, transformation)
      add_entity(ComponentInstance.new(self, definition, Geom::Transformation.new(transformation)))
    end

    def add_image(path, point, width, height = width)
      add_entity(Image.new(self, path, Geom::Transformation.new(Geom::Point3d.new(*point.to_a)), width, height))
    end

    def bounds = to_a.each_with_object(Geom::BoundingBox.new) { |e, box| box.add(e.bounds) }

    private

    def edge(a, b)
      to_a.find { |e| e.is_a?(Edge) && e.connects?(a, b) } || add_entity(Edge.new(self, a, b))
    end
  end

  # Groups, component instances and images place a definition's or picture's box with their
  # transformation.
  module Placed
    attr_reader :definition, :transformation

    def transformation=(transformation)
      @transformation = Geom::Transformation.new(transformation)
      changed
    end

    def bounds
      box = definition.entities.bounds
      return box if box.empty?
      corners = [box.min, box.max].map(&:to_a).then { |(a, b)| [a[0], b[0]].product([a[1], b[1]], [a[2], b[2]]) }
      Geom::BoundingBox.new.add(corners.map { |c| @transformation * Geom::Point3d.new(*c) })
    end
  end

  class ComponentInstance < Drawingelement
    include Placed

    def initialize(entities, definition, transformation)
      super(entities)
      @definition = definition
      @transformation = transformation
      definition.instances_list << self
    end
  end

  class Group < ComponentInstance
    def initialize(entities, definition)
      super(entities, definition, Geom::Transformation.new)
    end

    def entities = definition.entities
  end

  class Image < Drawingelement
    include Placed
    attr_reader :path, :width, :height

    def initialize(entities, path, transformation, width, height)
      super(entities)
      @path = path
      @width = width
      @height = height
      @transformation = transformation
      @definition = ComponentDefinition.new(model)
      @definition.entities.add_face([0, 0, 0], [width, 0, 0], [width, height, 0], [0, height, 0])
    end
  end

  class ComponentDefinition < Drawingelement
    attr_reader :entities, :name
    attr_accessor :group

    def initialize(model, name = '')
      super(Struct.new(:model, :parent).new(model, model))
      @name = name
      @entities = Entities.new(model, self)
      @instances = []
      @group = false
    end

    def name=(name)
      @name = name
      changed
    end
    def instances_list = @instances
    def instances = @instances.reject(&:deleted?)
    def group? = @group
    def bounds = @entities.bounds
  end

  class DefinitionList < Entity
    include Collection

    def initialize(model)
      super(model)
      @items = []
    end

    def add(name)
      definition = ComponentDefinition.new(model, name)
      @items << definition
      observers.notify(:onComponentAdded, self, definition)
      definition
    end

    def add_group = add("Group##{length + 1}").tap { |d| d.group = true }
  end

  class Layer < Entity
    attr_reader :name

    def initialize(model, name)
      super(model)
      @name = name
      @visible = true
    end

    def visible? = @visible
  end

  class Layers < Entity
    include Collection

    def initialize(model)
      super(model)
      @items = [Layer.new(model, 'Layer0')]
    end
  end

  # The eye looks at the target; up is kept square to the line of sight.
  class Camera
    attr_reader :eye, :target, :up, :fov, :height

    def initialize(eye = [0, -100, 0], target = [0, 0, 0], up = [0, 0, 1], perspective = true, fov = 35.0)
      set(eye, target, up)
      @perspective = perspective
      @fov = fov.to_f
      @height = 100.0
    end

    def set(eye, target, up)
      @eye = Geom::Point3d.new(*eye.to_a)
      @target = Geom::Point3d.new(*target.to_a)
      up = Geom::Vector3d.new(*up.to_a)
      @up = (up - direction.scale(up.dot(direction))).normalize
      self
    end

    def direction = (@target - @eye).normalize
    def perspective? = @perspective
  end

  class View
    attr_reader :model
    attr_accessor :camera

    def initialize(model)
      @model = model
      @camera = Camera.new
    end
  end

  class Model
    include Observable

    attr_reader :entities, :definitions, :layers, :path

    def initialize(path = '')
      @path = path
      @by_id = {}
      @definitions = DefinitionList.new(self)
      @layers = Layers.new(self)
      @entities = Entities.new(self, self)
    end

    def register(entity) = @by_id[entity.entityID] = entity
    def title = @path.empty? ? '' : File.basename(@path, '.*')
    def active_entities = @entities
    def active_view = @active_view ||= View.new(self)
    def bounds = @entities.bounds

    def find_entity_by_id(*ids)
      ids.flatten.map { |id| (e = @by_id[id]) && !e.deleted? ? e : nil }
    end
  end
end
