# SketchUp stand-in: cameras, the view, input points and tools.
