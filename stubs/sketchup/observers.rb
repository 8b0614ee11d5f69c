# SketchUp stand-in: the observer base classes that plug-ins derive from, and the list that each
# observable host object keeps.
module Sketchup
  module Observable
    # Observers are called only for the methods they define, as SketchUp does.
    class List
      def initialize = @observers = []
      def add(observer) = !!(@observers << observer unless @observers.include?(observer))
      def remove(observer) = !!@observers.delete(observer)

      def notify(event, *args)
        @observers.dup.each { |o| o.__send__(event, *args) if o.respond_to?(event) }
      end
    end

    def observers = @observers ||= List.new
    def add_observer(observer) = observers.add(observer)
    def remove_observer(observer) = observers.remove(observer)
  end

  %w[AppObserver ModelObserver DefinitionsObserver ToolsObserver EntityObserver EntitiesObserver
     MaterialsObserver LayersObserver PagesObserver SelectionObserver ShadowInfoObserver
     RenderingOptionsObserver ViewObserver].each { |name| const_set(name, Class.new) }
end
