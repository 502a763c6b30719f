using System.Data;
using System.Collections.Generic;

namespace ZaltaLio.Classes
{
    
    public static class DraftCartManager 
    {
        // Static dictionary to hold draft carts for all sessions
        private static readonly Dictionary<string, DataTable> _drafts = new Dictionary<string, DataTable>();

        /// <summary>
        /// Saves a draft cart for the specified session ID.
        /// </summary>
        /// <param name="sessionId">The session ID associated with this draft.</param>
        /// <param name="cart">The DataTable representing the cart's contents.</param>
        public static void SaveDraft(string sessionId, DataTable cart)
        {
            // Keeps a reference to the caller's table, not a copy. Later edits to that table
            // change the saved draft.
            _drafts[sessionId] = cart;
        }

        /// <summary>
        /// Loads a draft cart for the specified session ID.
        /// </summary>
        /// <param name="sessionId">The session ID to retrieve the draft cart.</param>
        /// <returns>The DataTable if a draft exists, otherwise null.</returns>
        public static DataTable LoadDraft(string sessionId)
        {
            // Returns the stored instance itself, so changes made by the caller change the draft.
            return _drafts.TryGetValue(sessionId, out var cart) ? cart : null;
        }

        /// <summary>
        /// Clears the draft cart for the specified session ID.
        /// </summary>
        /// <param name="sessionId">The session ID to clear the draft cart.</param>
        public static void ClearDraft(string sessionId)
        {
            // Remove already returns false for a missing key, so this check is not needed for
            // correctness.
            if (_drafts.ContainsKey(sessionId))
            {
                _drafts.Remove(sessionId);
            }
        }

        /// <summary>
        /// Checks if a draft exists for the specified session ID.
        /// </summary>
        /// <param name="sessionId">The session ID to check.</param>
        /// <returns>True if a draft exists, otherwise false.</returns>
        public static bool HasDraft(string sessionId)
        {
            return _drafts.ContainsKey(sessionId);
        }

        /// <summary>
        /// Retrieves all active session IDs with drafts (optional for multi-session management).
        /// </summary>
        /// <returns>A collection of active session IDs.</returns>
        public static IEnumerable<string> GetAllSessionIds()
        {
            // Returns the live key collection. Saving or clearing a draft while looping over it
            // throws.
            return _drafts.Keys;
        }
    }
}
