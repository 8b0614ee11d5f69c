# SketchUp stand-in: attributes, components, operations and undo, the edit path, saving, face
# meshes, the ray test and section planes. Values are computed from the model's own geometry.
module Sketchup
  # Geometry helpers shared by meshes, the ray test and section planes.
  module Plane
    module_function

    # The two coordinates kept when a polygon with this normal is laid flat.
    def flat_axes(normal) = [0, 1, 2] - [normal.to_a.map(&:abs).each_with_index.max[1]]

    # Twice the signed area of a flat polygon.
    def area(points) = points.each_index.sum { |i| points[i - 1][0] * points[i][1] - points[i][0] * points[i - 1][1] }

    def inside?(point, polygon)
      x, y = point
      polygon.each_index.count do |i|
        (ax, ay), (bx, by) = polygon[i - 1], polygon[i]
        (ay > y) != (by > y) && x < (bx - ax) * (y - ay) / (by - ay) + ax
      end.odd?
    end

    # The area vector of a polygon in space: its normal times twice its area.
    def normal(points)
      sums = points.each_cons(2).map { |a, b| ((a - points[0]) * (b - points[0])).to_a }.transpose.map(&:sum)
      Geom::Vector3d.new(*sums)
    end

    # Axes lying in a plane, as SketchUp picks them for a normal.
    def axes(normal)
      near_z = normal.x.abs < 1.0 / 64 && normal.y.abs < 1.0 / 64
      x = ((near_z ? Geom::Vector3d.new(0, 1, 0) : Geom::Vector3d.new(0, 0, 1)) * normal).normalize
      [x, normal * x]
    end

    # [a, b, c, d] with a unit normal, from [a, b, c, d] or [point, vector].
    def coefficients(plane)
      if plane.size == 4
        length = Geom::Vector3d.new(*plane[0, 3]).length
        return plane.map { |c| c.to_f / length }
      end
      point, vector = plane
      n = Geom::Vector3d.new(*vector.to_a).normalize
      [n.x, n.y, n.z, -n.dot(Geom::Vector3d.new(*point.to_a))]
    end
  end

  # Named dictionaries of attributes, held by the model and by every entity.
  module Attributes
    def attribute_dictionaries = @attribute_dictionaries&.then { |d| d.to_a.empty? ? nil : d }

    def attribute_dictionary(name, create = false)
      return attribute_dictionaries&.[](name) unless create
      @attribute_dictionaries ||= AttributeDictionaries.new(is_a?(Model) ? self : model, self)
      @attribute_dictionaries.add(name)
    end
  end

  class AttributeDictionaries < Entity
    include Enumerable

    def initialize(model, owner)
      super(model, owner)
      @dictionaries = {}
    end

    def to_a = @dictionaries.values.reject(&:deleted?)
    def each(&block) = to_a.each(&block)
    def [](name) = to_a.find { |d| d.name == name }
    def add(name) = self[name] || (@dictionaries[name] = AttributeDictionary.new(model, self, name))
  end

  class AttributeDictionary < Entity
    attr_reader :name

    def initialize(model, dictionaries, name)
      super(model, dictionaries)
      @name = name
      @values = {}
    end

    def [](key) = @values[key.to_s]
    def []=(key, value)
      @values[key.to_s] = value
    end
    def keys = @values.keys
    def delete_key(key) = @values.delete(key.to_s)
    def to_a = @values.to_a
  end

  class Entity
    include Attributes
  end

  class Entities
    # The contents as text, a line an entity, for the files the stand-in writes.
    def to_text
      map do |e|
        box = e.respond_to?(:bounds) ? [e.bounds.min, e.bounds.max] : []
        [e.class.name, e.entityID, *box].join(' ')
      end.join("\n")
    end

    def add_section_plane(plane) = add_entity(SectionPlane.new(self, plane))
    def active_section_plane = @active_section_plane&.deleted? ? nil : @active_section_plane
    def active_section_plane=(section_plane)
      @active_section_plane = section_plane
    end
  end

  # A plane that cuts the model; the active one of its entities is the cut in use.
  class SectionPlane < Drawingelement
    def initialize(entities, plane)
      super(entities)
      @plane = Plane.coefficients(plane)
    end

    def get_plane = @plane.dup
    def activate
      parent_entities.active_section_plane = self
      self
    end

    def bounds = Geom::BoundingBox.new
  end

  class Face
    # Triangles cut from the face (ear clipping in its plane); an edge inside the face is hidden,
    # marked by a negative index. UVQ put the points in the plane's axes, in inches.
    def mesh(flags = 0)
      mesh = Geom::PolygonMesh.new
      indices = @vertices.map { |p| mesh.add_point(p) }
      triangles.each do |t|
        mesh.add_polygon(t.each_with_index.map { |i, k| outline?(i, t[(k + 1) % 3]) ? indices[i] : -indices[i] })
      end
      indices.zip(@vertices).each { |index, point| fill_mesh_point(mesh, index, point, flags) }
      mesh
    end

    # Where the ray (origin, unit direction) meets the face placed by transformation: the
    # distance along the ray, nil when it misses or the face is behind the origin.
    def ray_distance(transformation, origin, direction)
      points = @vertices.map { |p| transformation * p }
      n = Plane.normal(points)
      along = n.dot(direction)
      return if along.abs < 1e-12
      t = n.dot(points[0] - origin) / along
      return if t <= 1e-9
      axes = Plane.flat_axes(n)
      t if Plane.inside?((origin + direction.scale(t)).to_a.values_at(*axes), points.map { |p| p.to_a.values_at(*axes) })
    end

    private

    def outline?(i, j) = [1, @vertices.size - 1].include?((i - j).abs)

    def fill_mesh_point(mesh, index, point, flags)
      [[1, normal], [2, normal.reverse]].each do |flag, side|
        u, v = Plane.axes(side).map { |axis| axis.dot(Geom::Vector3d.new(*point.to_a)) }
        mesh.set_uv(index, Geom::Point3d.new(u, v, 1), flag == 1) if flags & flag != 0
      end
      mesh.set_normal(index, normal) if flags & 4 != 0
    end

    def triangles
      flat = @vertices.map { |p| p.to_a.values_at(*Plane.flat_axes(normal)) }
      turn = Plane.area(flat) <=> 0
      left = flat.each_index.to_a
      cut = []
      while left.size > 3
        k = left.each_index.find { |i| ear?(flat, left, i, turn) } || 0
        cut << [left[k - 1], left[k], left[(k + 1) % left.size]]
        left.delete_at(k)
      end
      cut << left
    end

    def ear?(flat, left, k, turn)
      a, b, c = [left[k - 1], left[k], left[(k + 1) % left.size]]
      return false unless Plane.area([flat[a], flat[b], flat[c]]) * turn > 0
      (left - [a, b, c]).none? { |i| Plane.inside?(flat[i], [flat[a], flat[b], flat[c]]) }
    end
  end

  class Behavior < Entity
    def initialize(model, definition)
      super(model, definition)
      @always_face_camera = false
      @shadows_face_sun = true
      @no_scale_mask = 0
    end

    def always_face_camera? = @always_face_camera
    def always_face_camera=(value)
      @always_face_camera = value ? true : false
    end
    # Shadows turn to the sun only for a component that turns to the camera.
    def shadows_face_sun? = @always_face_camera && @shadows_face_sun
    def shadows_face_sun=(value)
      @shadows_face_sun = value ? true : false
    end
    def no_scale_mask? = @no_scale_mask
    def no_scale_mask=(mask)
      @no_scale_mask = Integer(mask) & 127
    end
  end

  class ComponentDefinition
    attr_reader :path

    def behavior = @behavior ||= Behavior.new(model, self)

    # No entities collection holds a definition: its own observers hear of a change.
    def changed = observers.notify(:onChangeEntity, self)

    # Writes the definition to a file; false when the host cannot write there.
    def save_as(path)
      File.write(path, "#{name}\n#{entities.to_text}\n")
      @path = path
      true
    rescue SystemCallError
      false
    end
  end

  class DefinitionList
    # Takes a definition and its instances out of the model.
    def remove(definition)
      return false unless to_a.include?(definition)
      definition.instances.each(&:erase!)
      definition.erase_entity
      observers.notify(:onComponentRemoved, self, definition)
      true
    end
  end

  class Model
    include Attributes

    # An operation keeps, for each object it changed, its state before and after; observers'
    # lists are not part of the state.
    UNTRACKED = %i[@observers].freeze

    # Valid while it is the application's model (a new or opened model replaces it).
    def valid? = Sketchup.active_model.equal?(self)
    def georeferenced? = !!attribute_dictionary('GeoReference')&.[]('UsesGeoReferencing')

    # The user's Add Location.
    def add_location(latitude, longitude)
      geo = attribute_dictionary('GeoReference', true)
      geo['Latitude'] = latitude
      geo['Longitude'] = longitude
      geo['UsesGeoReferencing'] = true
    end

    # File > Save: observers hear before and after; the file lists the model's geometry.
    def save(path = @path)
      observers.notify(:onPreSaveModel, self)
      File.write(path, "#{entities.to_text}\n")
      @path = path
      observers.notify(:onPostSaveModel, self)
      true
    rescue SystemCallError
      false
    end

    # The groups and components open for editing, outermost first; nil at the top level.
    def active_path = edit_path.empty? ? nil : edit_path.dup

    # The user opens (double-click) or closes groups and components for editing.
    def active_path=(path)
      path = Array(path)
      holder = @entities
      path.each do |e|
        raise ArgumentError, 'not a valid edit path' unless e.is_a?(ComponentInstance) && e.parent_entities.equal?(holder)
        holder = e.definition.entities
      end
      @edit_path = path.dup
      observers.notify(:onActivePathChanged, self)
    end

    def close_active
      return false if edit_path.empty?
      self.active_path = edit_path[0...-1]
      true
    end

    def active_entities = edit_path.empty? ? @entities : edit_path.last.definition.entities
    def edit_transform = edit_path.map(&:transformation).reduce(Geom::Transformation.new, :*)

    # The component the user is placing: the next click puts an instance there, and with repeat
    # the placing goes on.
    def place_component(definition, repeat = false)
      @placing = definition && [definition, repeat]
      self
    end

    # The user's click at a point while placing a component.
    def click_to_place(point)
      definition, repeat = @placing
      return unless definition
      @placing = nil unless repeat
      active_entities.add_instance(definition, Geom::Transformation.new(Geom::Point3d.new(*point.to_a)))
    end

    # The nearest face hit in front of the ray's origin: [point, path to the face], or nil.
    # With wysiwyg, hidden entities are not hit.
    def raytest(ray, wysiwyg = true)
      origin = Geom::Point3d.new(*ray[0].to_a)
      direction = Geom::Vector3d.new(*ray[1].to_a).normalize
      distance, path = ray_hits(@entities, Geom::Transformation.new, [], origin, direction, wysiwyg).min_by(&:first)
      distance && [origin + direction.scale(distance), path]
    end

    def start_operation(name, _disable_ui = false, _next_transparent = false, transparent = false)
      commit_operation if @operation
      @operation = { name: name, transparent: transparent, before: snapshot }
      observers.notify(:onTransactionStart, self)
      true
    end

    def commit_operation
      return false unless @operation
      operation, @operation = @operation, nil
      changes = changes_since(operation[:before])
      if changes.empty?
        observers.notify(:onTransactionEmpty, self)
      else
        record(operation[:name], changes, operation[:transparent])
        observers.notify(:onTransactionCommit, self)
      end
      true
    end

    # Everything done since start_operation is undone.
    def abort_operation
      return false unless @operation
      operation, @operation = @operation, nil
      changes_since(operation[:before]).each { |object, (before, _)| restore(object, before) }
      observers.notify(:onTransactionAbort, self)
      true
    end

    # Edit > Undo and Edit > Redo.
    def undo = step_back_or_forth(undo_stack, redo_stack, 0, :onTransactionUndo)
    def redo = step_back_or_forth(redo_stack, undo_stack, 1, :onTransactionRedo)

    private

    def edit_path = @edit_path ||= []
    def undo_stack = @undo_stack ||= []
    def redo_stack = @redo_stack ||= []

    def ray_hits(entities, transformation, path, origin, direction, wysiwyg)
      entities.flat_map do |e|
        next [] if wysiwyg && !e.visible?
        case e
        when Face then (t = e.ray_distance(transformation, origin, direction)) ? [[t, path + [e]]] : []
        when Placed then ray_hits(e.definition.entities, transformation * e.transformation, path + [e], origin, direction, wysiwyg)
        else []
        end
      end
    end

    # A transparent operation joins the one before it, so one undo takes back both.
    def record(name, changes, transparent)
      last = undo_stack.last
      if transparent && last
        changes.each { |object, (before, after)| last[:changes][object] = [last[:changes].fetch(object, [before])[0], after] }
      else
        undo_stack << { name: name, changes: changes }
      end
      redo_stack.clear
    end

    def step_back_or_forth(from, to, side, event)
      commit_operation if @operation
      return false unless (step = from.pop)
      step[:changes].each { |object, states| restore(object, states[side]) }
      to << step
      observers.notify(event, self)
      true
    end

    def tracked
      @by_id.values + [@entities] + @by_id.values.grep(ComponentDefinition).map(&:entities)
    end

    def snapshot = tracked.each_with_object({}.compare_by_identity) { |o, states| states[o] = state_of(o) }

    def changes_since(before)
      tracked.each_with_object({}.compare_by_identity) do |o, changes|
        after = state_of(o)
        changes[o] = [before[o], after] unless before[o] == after
      end
    end

    def state_of(object)
      (object.instance_variables - UNTRACKED).to_h { |v| [v, copy(object.instance_variable_get(v))] }
    end

    def copy(value) = value.is_a?(Array) || value.is_a?(Hash) ? value.dup : value

    # An object made during the step had no state before it: it is gone again.
    def restore(object, state)
      return object.instance_variable_set(:@deleted, true) unless state
      (object.instance_variables - UNTRACKED - state.keys).each { |v| object.remove_instance_variable(v) }
      state.each { |v, value| object.instance_variable_set(v, copy(value)) }
    end
  end

  class << self
    def undo = active_model&.undo
    def redo = active_model&.redo
  end
end
