# SketchUp stand-in: attributes, components, operations, ray test and section planes.
