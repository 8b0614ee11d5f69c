# SketchUp stand-in part: scenes (pages) and their transitions, shadow settings, rendering options
# and the options manager.
module Sketchup
  # A scene keeps what the view showed when it was made: a copy of the camera, the hidden
  # entities, layers and folders, and the shadow settings.
  class Page < Entity
    attr_reader :name, :camera, :hidden_entities, :layers, :layer_folders, :shadow_info, :transition_time

    { camera: 1, rendering_options: 2, shadow_info: 4, hidden_layers: 32, section_planes: 64,
      hidden_geometry: 256, hidden_objects: 512 }.each do |use, bit|
      define_method(:"use_#{use}?") { @flags & bit != 0 }
    end

    def initialize(pages, name, flags)
      super(pages.model, pages)
      @pages = pages
      @name = name
      @flags = flags
      view = model.active_view.camera
      @camera = Camera.new(view.eye, view.target, view.up, view.perspective?, view.fov)
      @hidden_entities = model.entities.reject(&:visible?)
      @layers = model.layers.reject(&:visible?)
      @layer_folders = model.layers.all_folders.reject(&:visible?)
      @shadow_info = model.shadow_info.copy
      @transition_time = -1.0
    end

    def name=(name)
      @name = name
      @pages.contents_modified
    end

    # Seconds; below zero the model's PageOptions TransitionTime is used.
    def transition_time=(seconds)
      @transition_time = seconds.to_f
    end

    # The camera `percent` of the way from `from` to this scene's.
    def camera_at(from, percent)
      mix = ->(a, b) { a.to_a.zip(b.to_a).map { |x, y| x + (y - x) * percent } }
      Camera.new(mix.(from.eye, @camera.eye), mix.(from.target, @camera.target), mix.(from.up, @camera.up),
                 @camera.perspective?, from.fov + (@camera.fov - from.fov) * percent)
    end
  end

  class Pages < Entity
    include Collection
    ALL = 4095

    @frame_observers = {}
    @last_frame_observer = 0

    # Frame change observers belong to the application; each gets an id to remove it by.
    class << self
      def add_frame_change_observer(observer)
        @frame_observers[@last_frame_observer += 1] = observer
        @last_frame_observer
      end

      def remove_frame_change_observer(id) = !!@frame_observers.delete(id)
      def frame_changed(*args) = @frame_observers.values.each { |o| o.frameChange(*args) }
    end

    attr_reader :selected_page

    def initialize(model)
      super(model)
      @items = []
    end

    # The new scene shows the view as it is and becomes the selected one.
    def add(name = nil, flags = ALL, index = -1)
      page = Page.new(self, name || "Scene #{length + 1}", flags)
      @items.insert(index, page)
      @selected_page = page
      observers.notify(:onElementAdded, self, page)
      contents_modified
      page
    end

    def erase(page)
      return false unless to_a.include?(page)
      page.erase_entity
      @selected_page = to_a.first if @selected_page == page
      observers.notify(:onElementRemoved, self, page)
      contents_modified
      true
    end

    def contents_modified = observers.notify(:onContentsModified, self)

    # As when the user clicks the scene's tab: the transition to it starts from the view as it is.
    def selected_page=(page)
      @transition = { from: @selected_page, to: page, camera: model.active_view.camera, elapsed: 0.0 }
      @selected_page = page
    end

    # The host draws the next frame of the running transition, `seconds` after the last one: the
    # camera moves toward the scene's and frame change observers hear how far along it is (0..1).
    def next_frame(seconds)
      return false unless (transition = @transition)
      transition[:elapsed] += seconds
      duration = transition_duration(transition[:to])
      percent = duration.positive? ? [transition[:elapsed] / duration, 1.0].min : 1.0
      to = transition[:to]
      model.active_view.camera = to.camera_at(transition[:camera], percent) if to.use_camera?
      @transition = nil if percent >= 1.0
      Pages.frame_changed(transition[:from], to, percent)
      true
    end

    private

    def transition_duration(page)
      options = model.options['PageOptions']
      return 0.0 unless options['ShowTransition']
      page.transition_time.negative? ? options['TransitionTime'].to_f : page.transition_time
    end
  end

  # Keys as SketchUp names them. Each change is told with the number SketchUp gives its kind:
  # 0 time or date, 1 display shadows, 2 light or dark, 3 location, 4 solar orientation, 7 use sun
  # for shading, 8 display from edges, 9 on ground, 10 on faces.
  class ShadowInfo < Entity
    KINDS = { 'ShadowTime_time_t' => 0, 'DisplayShadows' => 1, 'Light' => 2, 'Dark' => 2, 'City' => 3,
              'Country' => 3, 'Latitude' => 3, 'Longitude' => 3, 'TZOffset' => 3, 'NorthAngle' => 4,
              'UseSunForAllShading' => 7, 'DisplayEdges' => 8, 'DisplayOnGroundPlane' => 9,
              'DisplayOnAllFaces' => 10 }.freeze

    def initialize(model, values = nil)
      super(model)
      @values = values || {
        'City' => 'Boulder (CO)', 'Country' => 'USA', 'Latitude' => 40.017, 'Longitude' => -105.283,
        'TZOffset' => -7.0, 'NorthAngle' => 0.0, 'ShadowTime_time_t' => Time.utc(2002, 11, 8, 13, 30).to_i,
        'DisplayShadows' => false, 'Light' => 80, 'Dark' => 45, 'UseSunForAllShading' => false,
        'DisplayEdges' => false, 'DisplayOnGroundPlane' => true, 'DisplayOnAllFaces' => true
      }
    end

    def copy = ShadowInfo.new(model, @values.dup)

    # ShadowTime is the model's local clock time, given as UTC.
    def [](key)
      case key
      when 'ShadowTime' then Time.at(@values['ShadowTime_time_t']).utc
      when 'SunDirection' then sun_direction
      else @values[key]
      end
    end

    def []=(key, value)
      key, value = 'ShadowTime_time_t', value.to_i if key == 'ShadowTime'
      raise ArgumentError, "no shadow setting #{key}" unless KINDS.key?(key)
      @values[key] = value
      observers.notify(:onShadowInfoChanged, self, KINDS[key])
      value
    end

    # Toward the sun, from the date and solar time at the location: x east and y north when the
    # north angle is 0, z up.
    def sun_direction
      time = self['ShadowTime']
      rad = Math::PI / 180
      latitude = @values['Latitude'] * rad
      declination = -23.44 * rad * Math.cos(2 * Math::PI * (time.yday + 10) / 365)
      clock_hours = time.hour + time.min / 60.0 + time.sec / 3600.0
      solar_hours = clock_hours + @values['Longitude'] / 15.0 - @values['TZOffset']
      hour_angle = (solar_hours - 12) * 15 * rad
      east = -Math.cos(declination) * Math.sin(hour_angle)
      north = Math.cos(latitude) * Math.sin(declination) -
              Math.sin(latitude) * Math.cos(declination) * Math.cos(hour_angle)
      up = Math.sin(latitude) * Math.sin(declination) +
           Math.cos(latitude) * Math.cos(declination) * Math.cos(hour_angle)
      turn = @values['NorthAngle'] * rad
      Geom::Vector3d.new(east * Math.cos(turn) + north * Math.sin(turn),
                         north * Math.cos(turn) - east * Math.sin(turn), up)
    end
  end

  # A change is told with the key's place in this list as its kind.
  class RenderingOptions < Entity
    DEFAULTS = { 'DisplaySectionCuts' => true, 'DisplaySectionPlanes' => true, 'DrawHidden' => false,
                 'DisplayFog' => false, 'Texture' => true, 'EdgeDisplayMode' => 1, 'FaceColorMode' => 0 }.freeze

    def initialize(model)
      super(model)
      @values = DEFAULTS.dup
    end

    def [](key) = @values[key]

    def []=(key, value)
      raise ArgumentError, "no rendering option #{key}" unless @values.key?(key)
      @values[key] = value
      observers.notify(:onRenderingOptionsChanged, self, DEFAULTS.keys.index(key))
      value
    end
  end

  class OptionsProvider
    attr_reader :name

    def initialize(name, values)
      @name = name
      @values = values
    end

    def [](key) = @values[key]

    def []=(key, value)
      raise ArgumentError, "no option #{key} in #{@name}" unless @values.key?(key)
      @values[key] = value
    end
  end

  # The model's option providers by name, each starting from these defaults.
  class OptionsManager
    PROVIDERS = { 'PageOptions' => { 'ShowTransition' => true, 'TransitionTime' => 2.0 } }

    def initialize
      @providers = PROVIDERS.to_h { |name, values| [name, OptionsProvider.new(name, values.dup)] }
    end

    def [](name) = @providers[name]
  end

  class Model
    def pages = @pages ||= Pages.new(self)
    def shadow_info = @shadow_info ||= ShadowInfo.new(self)
    def rendering_options = @rendering_options ||= RenderingOptions.new(self)
    def options = @options ||= OptionsManager.new
  end
end
