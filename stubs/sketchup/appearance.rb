# SketchUp stand-in: materials, textures, layers, scenes, shadows, options and selection.
