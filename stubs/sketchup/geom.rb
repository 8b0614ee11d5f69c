# SketchUp stand-in: the Geom module (points, vectors, transformations, meshes, boxes), computing
# on the values it is given. Lengths are inches, as in SketchUp.
module Geom
  class Point3d
    attr_accessor :x, :y, :z

    def initialize(x = 0.0, y = 0.0, z = 0.0)
      x, y, z = x.to_a if x.respond_to?(:to_a)
      @x, @y, @z = x.to_f, y.to_f, z.to_f
    end

    def to_a = [@x, @y, @z]
    def ==(other) = other.respond_to?(:to_a) && to_a == other.to_a.map(&:to_f)
    alias eql? ==
    def hash = to_a.hash
    def -(other) = Vector3d.new(@x - other.x, @y - other.y, @z - other.z)
    def +(vector) = Point3d.new(@x + vector.x, @y + vector.y, @z + vector.z)
    def distance(other) = (self - other).length
    def to_s = "Point3d(#{@x}, #{@y}, #{@z})"
  end

  class Vector3d < Point3d
    def length = Math.sqrt(dot(self))
    def dot(other) = @x * other.x + @y * other.y + @z * other.z
    def *(other) = Vector3d.new(@y * other.z - @z * other.y, @z * other.x - @x * other.z, @x * other.y - @y * other.x)
    def scale(factor) = Vector3d.new(@x * factor, @y * factor, @z * factor)
    def normalize = scale(1.0 / length)
    def reverse = scale(-1.0)
    def valid? = length > 0
    def to_s = "Vector3d(#{@x}, #{@y}, #{@z})"
  end

  # Sixteen values in column order: translation at 12..14, weight at 15.
  class Transformation
    def initialize(values = nil)
      @values = case values
                when nil then [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1].map(&:to_f)
                when Point3d then [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, values.x, values.y, values.z, 1].map(&:to_f)
                when Transformation then values.to_a
                else values.to_a.map(&:to_f)
                end
    end

    def to_a = @values.dup
    def origin = Point3d.new(*@values[12, 3].map { |v| v / @values[15] })

    def *(other)
      return Transformation.new(multiply(other.to_a)) if other.is_a?(Transformation)
      m = @values
      x, y, z = other.to_a
      return Vector3d.new(*[0, 1, 2].map { |r| m[r] * x + m[4 + r] * y + m[8 + r] * z }) if other.is_a?(Vector3d)
      w = m[3] * x + m[7] * y + m[11] * z + m[15]
      Point3d.new(*[0, 1, 2].map { |r| (m[r] * x + m[4 + r] * y + m[8 + r] * z + m[12 + r]) / w })
    end

    private

    def multiply(b)
      a = @values
      (0...16).map { |i| c, r = i.divmod(4); (0...4).sum { |k| a[k * 4 + r] * b[c * 4 + k] } }
    end
  end

  class BoundingBox
    attr_reader :min, :max

    def add(*points)
      points.flatten.each do |p|
        next add(p.min, p.max) if p.is_a?(BoundingBox) && !p.empty?
        next if p.is_a?(BoundingBox)
        p = p.to_a
        @min = @min ? Point3d.new(*@min.to_a.zip(p).map(&:min)) : Point3d.new(*p)
        @max = @max ? Point3d.new(*@max.to_a.zip(p).map(&:max)) : Point3d.new(*p)
      end
      self
    end

    def empty? = @min.nil?
    def min = @min || Point3d.new
    def max = @max || Point3d.new
  end

  # Point indices are 1-based; a negative index marks the edge after it as hidden.
  class PolygonMesh
    attr_reader :points, :polygons

    def initialize(point_count = 0, polygon_count = 0)
      @points = []
      @polygons = []
      @normals = []
      @uvs = { true => [], false => [] }
    end

    def add_point(point)
      point = Point3d.new(*point.to_a)
      index = @points.index(point)
      return index + 1 if index
      @points << point
      @points.size
    end

    def add_polygon(*indices)
      indices = indices.flatten.map { |i| i.is_a?(Integer) ? i : add_point(i) }
      @polygons << indices
      @polygons.size
    end

    def count_points = @points.size
    def point_at(index) = @points[index.abs - 1]
    def normal_at(index) = @normals[index - 1]
    def uvs(front) = @uvs[front]
    def set_normal(index, normal) = @normals[index - 1] = normal
    def set_uv(index, uvq, front) = @uvs[front][index - 1] = uvq
  end
end
