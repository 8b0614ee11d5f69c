# SketchUp stand-in: cameras, the view, input points and tools. The view projects through its
# camera onto a viewport whose size the host sets, records what is drawn on it so a run can show
# it, and picks what lies under a pixel by casting the pick ray at the model's faces and edges.
module Sketchup
  # A point where edges meet; the stand-in's edges keep points, so the vertex at a point of some
  # entities is made when it is first asked for.
  class Vertex < Entity
    attr_reader :position

    def initialize(entities, position)
      super(entities.model, entities.parent)
      @position = position
    end
  end

  class Entities
    def vertex_at(point) = (@vertices ||= {})[point] ||= Vertex.new(self, point)
  end

  # The view a camera belongs to hears of each change to it.
  class Camera
    attr_accessor :view

    alias_method :orient, :set

    def set(eye, target, up) = orient(eye, target, up).tap { changed }

    def perspective=(value)
      @perspective = value
      changed
    end

    def fov=(degrees)
      @fov = degrees.to_f
      changed
    end

    def height=(height)
      @height = height.to_f
      changed
    end

    # 0.0 is SketchUp's "same as the view": the stand-in's cameras have no ratio of their own.
    def aspect_ratio = 0.0
    # The field of view spans the view's height; there is no 2D pan or zoom.
    def fov_is_height? = true
    def is_2d? = false
    def xaxis = (direction * @up).normalize
    def yaxis = (xaxis * direction).normalize

    private

    def changed = @view&.camera_changed
  end

  class View
    include Observable

    # How many pixels from the cursor a pick reaches.
    APERTURE = 5

    attr_reader :vpwidth, :vpheight, :drawn, :tooltip, :inference_lock

    # The viewport starts at 800 by 600 pixels until the user resizes the window.
    def initialize(model)
      @model = model
      @vpwidth = 800
      @vpheight = 600
      @drawn = []
      @color = Color.new
      @stipple = ''
      @line_width = 1
      @inference_lock = []
      self.camera = Camera.new
    end

    def camera=(camera)
      @camera.view = nil if @camera&.view.equal?(self)
      @camera = camera
      camera.view = self
      camera_changed
    end

    def camera_changed = observers.notify(:onViewChanged, self)

    # The user resizes SketchUp's window.
    def resize(width, height)
      @vpwidth = width
      @vpheight = height
      camera_changed
    end

    def drawing_color=(color)
      @color = color
    end

    def line_stipple=(pattern)
      @stipple = pattern
    end

    def line_width=(width)
      @line_width = width
    end

    def tooltip=(text)
      @tooltip = text
    end

    # Lines along an axis take the axis's colour, others black.
    def set_color_from_line(point1, point2)
      direction = (Geom::Point3d.new(*point2.to_a) - Geom::Point3d.new(*point1.to_a)).normalize
      axis = (0..2).find { |i| (direction.to_a[i].abs - 1).abs < 1e-9 }
      self.drawing_color = Color.new(*[0, 1, 2].map { |i| i == axis ? 255 : 0 })
      self
    end

    # Each drawing call is kept with the colour, stipple and width it was drawn in.
    def draw(mode, *points) = record(:draw, mode, points)
    def draw2d(mode, *points) = record(:draw2d, mode, points)
    def draw_lines(*points) = record(:draw_lines, 1, points)
    def draw_points(points, size = 6, style = 3, color = @color)
      record(:draw_points, 0, [points], size: size, style: style, color: color)
    end

    def invalidate
      @invalid = true
      self
    end

    def invalid? = !!@invalid

    # Redraws now: what was drawn goes, and the active tool draws again.
    def refresh
      @invalid = false
      @drawn.clear
      model.tools.draw(self)
      self
    end

    # The box the view must show: the model's geometry and what the active tool draws.
    def extents = model.bounds.add(model.tools.extents)

    def screen_coords(point)
      offset = Geom::Point3d.new(*point.to_a) - camera.eye
      x, y, z = [camera.xaxis, camera.yaxis, camera.direction].map { |axis| offset.dot(axis) }
      factor = camera.perspective? ? scale / z : scale
      Geom::Point3d.new(@vpwidth / 2.0 + x * factor, @vpheight / 2.0 - y * factor, z)
    end

    # The ray through a pixel: its start and its direction.
    def pickray(x, y)
      right = camera.xaxis.scale((x - @vpwidth / 2.0) / scale)
      across = sum(right, camera.yaxis.scale((@vpheight / 2.0 - y) / scale))
      return [camera.eye + across, camera.direction] unless camera.perspective?
      [camera.eye, sum(across, camera.direction).normalize]
    end

    def pick_helper = PickHelper.new(self)

    def lock_inference(input_point = nil, other = nil)
      @inference_lock = [input_point, other].compact.map(&:position)
      self
    end

    def inference_locked? = !@inference_lock.empty?

    private

    # Pixels per inch one inch ahead of the eye (perspective) or anywhere (orthographic).
    def scale
      return @vpheight / camera.height unless camera.perspective?
      @vpheight / 2.0 / Math.tan(camera.fov * Math::PI / 360)
    end

    def sum(*vectors) = Geom::Vector3d.new(*vectors.map(&:to_a).transpose.map(&:sum))

    def record(call, mode, points, **details)
      points = points[0] if points.size == 1 && points[0].is_a?(Array) && !points[0][0].is_a?(Numeric)
      points = points.map { |p| Geom::Point3d.new(*p.to_a) }
      @drawn << { call: call, mode: mode, points: points, color: @color, stipple: @stipple, width: @line_width,
                  **details }
      self
    end
  end

  # Finds what the pick ray through a pixel meets: faces it passes through, edges and vertices
  # within the aperture, inside groups and components too.
  class PickHelper
    def initialize(view)
      @view = view
      @picked = []
    end

    # The top-level entities whose faces the ray meets, nearest first.
    def do_pick(x, y, _aperture = View::APERTURE)
      faces = hits(x, y).select { |h| h[:kind] == :face }.sort_by { |h| h[:depth] }
      @picked = faces.map { |h| h[:path].first || h[:entity] }.uniq
      @picked.size
    end

    def count = @picked.size
    def best_picked = @picked.first

    # Each hit: kind (:vertex, :edge or :face), entity, point, depth from the eye, the path of
    # instances it lies in and their transformation.
    def hits(x, y)
      origin, direction = @view.pickray(x, y)
      found = []
      walk(@view.model.active_entities, Geom::Transformation.new, []) do |entity, transformation, path|
        hit = lambda do |kind, e, point|
          depth = @view.screen_coords(point).z
          found << { kind: kind, entity: e, point: point, depth: depth, path: path, transformation: transformation }
        end
        points = entity.vertices.map { |v| transformation * v }
        if entity.is_a?(Face)
          point = face_hit(points, origin, direction)
          hit.(:face, entity, point) if point
        else
          entity.vertices.zip(points) { |v, p| hit.(:vertex, entity.parent_entities.vertex_at(v), p) if near?(p, x, y) }
          point = closest(*points, origin, direction)
          hit.(:edge, entity, point) if near?(point, x, y)
        end
      end
      found
    end

    private

    def walk(entities, transformation, path, &block)
      entities.each do |e|
        next unless e.visible?
        case e
        when Face, Edge then yield e, transformation, path
        when Placed then walk(e.definition.entities, transformation * e.transformation, path + [e], &block)
        end
      end
    end

    def near?(point, x, y)
      screen = @view.screen_coords(point)
      screen.z > 0 && Math.hypot(screen.x - x, screen.y - y) <= View::APERTURE
    end

    def face_hit(points, origin, direction)
      normal = normal_of(points)
      along = normal.dot(direction)
      return if along.abs < 1e-12
      distance = (points[0] - origin).dot(normal) / along
      return if distance <= 0
      point = origin + direction.scale(distance)
      point if inside?(point, points, normal)
    end

    # Newell's method, as Face#normal.
    def normal_of(points)
      terms = points.each_with_index.map do |a, i|
        b = points[(i + 1) % points.size]
        [(a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y)]
      end
      Geom::Vector3d.new(*terms.transpose.map(&:sum))
    end

    # Even-odd rule in the plane of the two axes the normal leans on least.
    def inside?(point, polygon, normal)
      keep = [0, 1, 2] - [normal.to_a.map(&:abs).each_with_index.max[1]]
      px, py = point.to_a.values_at(*keep)
      corners = polygon.map { |p| p.to_a.values_at(*keep) }
      crossings = corners.each_with_index.count do |(ax, ay), i|
        bx, by = corners[(i + 1) % corners.size]
        (ay > py) != (by > py) && px < ax + (py - ay) * (bx - ax) / (by - ay)
      end
      crossings.odd?
    end

    # The point of segment a-b nearest the line of the ray.
    def closest(a, b, origin, direction)
      u = b - a
      w = a - origin
      uu, ud, dd, uw, dw = u.dot(u), u.dot(direction), direction.dot(direction), u.dot(w), direction.dot(w)
      denominator = uu * dd - ud * ud
      s = denominator.abs < 1e-12 ? 0.0 : ((ud * dw - dd * uw) / denominator).clamp(0.0, 1.0)
      a + u.scale(s)
    end
  end

  # A point the user picks: a vertex, else an edge, else a face under the cursor; in empty space,
  # on the plane that faces the eye through the other input point (or the camera's target).
  class InputPoint
    KINDS = %i[vertex edge face].freeze
    TOOLTIPS = { vertex: 'Endpoint', edge: 'On Edge', face: 'On Face' }.freeze
    COLORS = { vertex: [0, 255, 0], edge: [255, 0, 0], face: [0, 0, 255] }.freeze

    attr_reader :position, :vertex, :edge, :face, :transformation, :depth

    def initialize(point = nil)
      clear
      return unless point
      @vertex = point if point.is_a?(Vertex)
      @position = Geom::Point3d.new(*(@vertex ? @vertex.position : point).to_a)
      @valid = true
    end

    def clear
      @position = Geom::Point3d.new
      @vertex = @edge = @face = nil
      @transformation = Geom::Transformation.new
      @depth = 0
      @valid = false
      self
    end

    def valid? = @valid
    def display? = !kind.nil?
    def tooltip = TOOLTIPS.fetch(kind, '')
    def degrees_of_freedom = { vertex: 0, edge: 1, face: 2 }.fetch(kind, 3)

    def pick(view, x, y, other = nil)
      before = state
      hit = view.pick_helper.hits(x, y).min_by { |h| [KINDS.index(h[:kind]), h[:depth]] }
      clear
      if hit
        take(hit)
      else
        @position = in_space(view, x, y, other)
      end
      @valid = true
      state != before
    end

    def copy!(other)
      other.instance_variables.each { |name| instance_variable_set(name, other.instance_variable_get(name)) }
      self
    end

    def draw(view)
      view.draw_points(@position, 10, 1, Color.new(*COLORS[kind])) if display?
      self
    end

    private

    def kind = KINDS.find { |k| instance_variable_get(:"@#{k}") }
    def state = [@valid, @position.to_a, @vertex, @edge, @face]

    def take(hit)
      instance_variable_set(:"@#{hit[:kind]}", hit[:entity])
      @position = hit[:point]
      @transformation = hit[:transformation]
      @depth = hit[:path].size + 1
    end

    def in_space(view, x, y, other)
      origin, direction = view.pickray(x, y)
      anchor = other&.valid? ? other.position : view.camera.target
      facing = view.camera.direction
      origin + direction.scale((anchor - origin).dot(facing) / direction.dot(facing))
    end
  end

  # The model's tool stack. Plug-ins' tools are numbered from 50001 on, as SketchUp numbers them,
  # and each is named RubyTool.
  class Tools
    include Observable

    FIRST_RUBY_TOOL_ID = 50_001
    ESCAPE = 27

    attr_reader :model

    def initialize(model)
      @model = model
      @stack = []
      @ids = {}.compare_by_identity
    end

    def active_tool = @stack.last
    def active_tool_id = active_tool && (@ids[active_tool] ||= FIRST_RUBY_TOOL_ID + @ids.size)
    def active_tool_name = active_tool && 'RubyTool'

    # Choosing the active tool again cancels what it was doing (reason 1).
    def select_tool(tool)
      return call(:onCancel, 1, view) if tool && tool.equal?(active_tool)
      @stack.reverse_each { |t| call_on(t, :deactivate, view) }
      @stack = [tool].compact
      activated
    end

    def push_tool(tool)
      call(:suspend, view)
      @stack << tool
      activated
      true
    end

    def pop_tool
      tool = @stack.pop
      return false unless tool
      call_on(tool, :deactivate, view)
      call(:resume, view)
      changed
      true
    end

    # The user's input in the view, passed to the active tool in the order SketchUp sends it;
    # Esc cancels (reason 0).
    def left_button_down(x, y, flags = 0) = call(:onLButtonDown, flags, x, y, view)
    def mouse_move(x, y, flags = 0) = call(:onMouseMove, flags, x, y, view)
    def key_up(key, repeat = 1, flags = 0) = call(:onKeyUp, key, repeat, flags, view)

    def key_down(key, repeat = 1, flags = 0)
      return call(:onCancel, 0, view) if key == ESCAPE
      call(:onKeyDown, key, repeat, flags, view)
    end

    def draw(view) = call(:draw, view)
    def extents = call(:getExtents) || Geom::BoundingBox.new

    private

    def view = model.active_view
    def call(event, *args) = call_on(active_tool, event, *args)
    def call_on(tool, event, *args) = tool.respond_to?(event) ? tool.__send__(event, *args) : nil

    def activated
      call(:activate)
      changed
    end

    def changed
      observers.notify(:onActiveToolChanged, self, active_tool_name, active_tool_id) if active_tool
    end
  end

  class Model
    def tools = @tools ||= Tools.new(self)
    def select_tool(tool) = tools.select_tool(tool).then { self }
  end
end
