/*
 * Wraps host Ruby entity objects as .NET IEntity implementations and turns any Ruby entity value
 * into the matching wrapper type. Create maps nil and Model values to null, then picks a
 * constructor from a static table keyed by Ruby class object. Classes not in the table are
 * resolved by walking their superclass chain, and the result is cached. Each property forwards to
 * a Ruby method call when it is read, so no result is held between reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Entity : RubyInstance, IEntity
    {
        private static readonly RubyId IdEntityId = "entityID";
        private static readonly RubyId IdModel = "model";
        
        /// <summary>
        /// Keyed by Ruby class objects. The static constructor seeds it with known host classes,
        /// and GetFactoryForType adds entries for subclasses the first time they are seen.
        /// </summary>
        private static readonly Dictionary<RubyValue, Func<RubyValue, IEntity>> Factories = new();

        /// <summary>
        /// Model values are not treated as entities here, and Create returns null for them.
        /// </summary>
        private static readonly RubyValue ModelClass = Do.rb_const_get(Sketchup.SketchupModule, "Model");

        static Entity()
        {
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Entity")] =
                value => new Entity(value);
            
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Drawingelement")] =
                value => new DrawingElement(value);
            
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Material")] =
                Material.CreateMaterial;
            
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Face")] =
                value => new Face(value);
            
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Edge")] =
                value => new Edge(value);
            
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Group")] =
                value => new Group(value);
            
            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Image")] =
                value => new Image(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "ComponentInstance")] =
                value => new ComponentInstance(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "ComponentDefinition")] =
                value => new ComponentDefinition(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Behavior")] =
                value => new Behavior(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "AttributeDictionaries")] =
                value => new AttributeDictionaries(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "AttributeDictionary")] =
                value => new AttributeDictionary(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Layer")] =
                value => new Layer(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Page")] =
                value => new Page(value);

            Factories[Do.rb_const_get(Sketchup.SketchupModule, "Texture")] =
                value => new Texture(value);
        }
        
        public Entity(RubyValue value) : base(value) {}

        /// <summary>
        /// The Ruby entityID result is converted to int and wrapped, with a new Ruby call on each
        /// read.
        /// </summary>
        public EntityId Id => new((int) rb_funcallv(Do, Value, IdEntityId));
        
        public IModel Model => RubyImpl.Sketchup.Model.Create(rb_funcallv(Do, Value, IdModel));
        
        public bool IsDeleted => (bool) rb_funcallv(Do, Value, "deleted?");
        
        public IAttributeDictionaries AttributeDictionaries
        {
            get
            {
                var value = rb_funcallv(Do, Value, "attribute_dictionaries");
                // A nil from Ruby means the entity has no dictionaries, and callers get null.
                if (value == RubyValue.Nil) return null; 
                return new AttributeDictionaries(value);
            }
        }

        public IAttributeDictionary AttributeDictionary(string name, bool create)
        {
            // The create flag is passed straight to the Ruby call, and a nil result becomes null.
            var value = rb_funcallv(Do, Value, "attribute_dictionary", name, create);
            if (value == RubyValue.Nil) return null; 
            return new AttributeDictionary(value);
        }

        /// <summary>
        /// Goes through Create so the parent gets its most specific wrapper type, or null when the
        /// parent is nil or a Model.
        /// </summary>
        public IEntity Parent => Create(rb_funcallv(Do, Value, "parent"));

        public void AddObserver(IEntityObserver observer)
        {
            // The .NET observer is mapped to its Ruby-side Eltador::EntityObserver object before
            // it is handed to the host.
            var rubyValue = EntityObserver.GetRubyValue(observer);
            rb_funcallv(Do, Value, "add_observer", rubyValue);
        }

        public void RemoveObserver(IEntityObserver observer)
        {
            var rubyValue = EntityObserver.GetRubyValue(observer);
            rb_funcallv(Do, Value, "remove_observer", rubyValue);
        }
        
        public static IEntity Create(RubyValue value)
        {
            if (value == RubyValue.Nil) return null;
            var rubyClass = value.GetRubyClass();
            // The check compares the exact class, so only values whose class is the Model class
            // itself are filtered out.
            if (rubyClass == ModelClass) return null;
            var factory = GetFactoryForType(rubyClass);
            return factory(value);
        }

        /// <summary>
        /// Yields each ancestor in order, ending with Object itself; the starting class is not
        /// yielded.
        /// </summary>
        private static IEnumerable<RubyValue> GetSuperClasses(RubyValue rubyClass)
        {
            while (rubyClass != RubyApi.Object)
            {
                rubyClass = Do.rb_class_get_superclass(rubyClass);
                yield return rubyClass;
            }
        }

        private static Func<RubyValue, IEntity> GetFactoryForType(RubyValue rubyClass)
        {
            // Fast path, taken for the class itself or for a subclass cached earlier.
            if (Factories.TryGetValue(rubyClass, out var factory)) return factory;

            var superClasses = GetSuperClasses(rubyClass).ToArray();
            // Takes the nearest ancestor that has a factory. Example: for a class Y whose
            // superclass Z derives from the host Group class, superClasses starts [Z, Group, ...],
            // idx is 1 and Group's factory is used.
            var idx = Array.FindIndex(superClasses, Factories.ContainsKey);
            if (idx < 0) throw new ArgumentException("No entity factory for ruby class " + rubyClass);
            var impl = superClasses[idx];
            factory = Factories[impl];
            // The class and every ancestor before the match (Z in the example) are cached, so
            // later lookups for any of them take a single dictionary hit.
            Factories[rubyClass] = factory;

            foreach (var cls in superClasses.Take(idx)) Factories[cls] = factory;

            return factory;
        }

        public override string ToString()
        {
            // A deleted entity shows a marker instead of its id.
            if (IsDeleted) return $"{base.ToString()} [DELETED]";
            // The id is inserted before each '>' in the base text.
            return base.ToString().Replace(">", $" - {Id}>");
        }
    }
}
