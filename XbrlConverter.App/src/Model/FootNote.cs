/*
 * Plain string holders for footnote data: a note, an arc and a fact locator, grouped under
 * FootNoteLinkLoad. FootNoteLinkLoad holds its locators, notes and arcs in three lists that are
 * created lazily, so reading any list never yields null. The classes only hold values; nothing
 * here resolves arc labels against locators or notes.
 */
using System.Collections.Generic;

namespace XbrlConverter.Model
{
    /// <summary>
    /// コメントを表すクラス
    /// </summary>
    public class FootNoteLoad
    {
        public string Type { get; set; }
        public string Role { get; set; }
        public string Label { get; set; }
        public string Lang { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// コメントのリンクを表すクラス
    /// </summary>
    public class FootNoteArcLoad
    {
        public string Type { get; set; }
        public string ArcRole { get; set; }
        /// <summary>
        /// FromLabel and ToLabel are kept as raw label text; these classes do nothing to check that
        /// a matching Label exists.
        /// </summary>
        public string FromLabel { get; set; }
        public string ToLabel { get; set; }
    }

    /// <summary>
    /// コメントが参照するファクトのロケーターを表すクラス
    /// </summary>
    public class FootNoteFactLocLoad
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Href { get; set; }
    }


    /// <summary>
    /// コメント、コメントリンク、ロケーターを含むツリー構造のクラス
    /// </summary>
    public class FootNoteLinkLoad
    {
        public string Type { get; set; }
        public string Role { get; set; }

        /// <summary>
        /// Backing field stays null until the first read of Locators or until a list is assigned.
        /// </summary>
        private List<FootNoteFactLocLoad> _locators;
        public List<FootNoteFactLocLoad> Locators
        {
            // The first read creates and stores an empty list, so callers can call Add without a
            // null check. Later reads return that same list.
            get => _locators ?? (_locators = new List<FootNoteFactLocLoad>());
            // Assigning null only clears the field, and the next get then creates a fresh empty
            // list. An assigned list is stored and returned as is.
            set => _locators = value;
        }

        private List<FootNoteLoad> _footNotes;
        public List<FootNoteLoad> FootNotes
        {
            // Same lazy creation as Locators: the list a caller adds notes to is the one later
            // reads return.
            get => _footNotes ?? (_footNotes = new List<FootNoteLoad>());
            set => _footNotes = value;
        }

        private List<FootNoteArcLoad> _footNoteArcs;
        public List<FootNoteArcLoad> FootNoteArcs
        {
            // Same lazy pattern, so an empty link reports three empty lists rather than nulls.
            get => _footNoteArcs ?? (_footNoteArcs = new List<FootNoteArcLoad>());
            set => _footNoteArcs = value;
        }

    }
}
