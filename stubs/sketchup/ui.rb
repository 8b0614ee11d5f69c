# SketchUp stand-in: the UI module (commands, toolbars, menus, message boxes, cursors).
