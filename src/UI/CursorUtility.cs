/*
 * Creates SketchUp cursors from image paths through Ruby's UI module and caches each returned id
 * by path, so repeated requests for the same path reuse one cursor.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.UI;
using System.Collections.Generic;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
	public class CursorUtility : ICursorUtility
	{
		private readonly Dictionary<string, int> _cursorCache = new Dictionary<string, int>();

		private static readonly RubyValue UiModule;

		static CursorUtility()
		{
			UiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
		}

		public int CreateCursor(string cursorPath)
		{
			// The cache belongs to each instance and is keyed by the exact path string, so two
			// different spellings of one file each create a cursor.
			if (!_cursorCache.ContainsKey(cursorPath))
			{
				// Both hotspot coordinates are sent as 0.
				var noHotSpot = (RubyValue) 0;

				var cursorId = RubyApi.rb_funcallv(RubyApi.Do, UiModule, "create_cursor", cursorPath, noHotSpot, noHotSpot);
				_cursorCache[cursorPath] = (int) cursorId;
			}

			return _cursorCache[cursorPath];
		}

		public void SetCursor(int cursorId)
		{
			RubyApi.rb_funcallv(RubyApi.Do, UiModule, "set_cursor", cursorId);
		}
	}
}
