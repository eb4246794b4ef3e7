/*
 * Holds one search hit: the document, page, match rectangles and search string. clone copies field
 * by field, so the copy shares the same rects list.
 */
using System.Collections.Generic;
using System.Windows;


namespace ZensaVel
{
	public struct FindResult
	{
		public string docName;
		public ZenrinixDoc zenrinixDoc;
		public int pageNoB1;
		public List<Rect> rects;
        public string lastFindString;


		public FindResult clone()
		{
			FindResult result = new FindResult();
			result.docName = docName;
			result.zenrinixDoc = zenrinixDoc;
			result.pageNoB1 = pageNoB1;
			result.rects = rects;
            result.lastFindString = lastFindString;

			return result;
		}
	}
}
