/*
 * Keeps an ordered queue of speaker lines: the current line is the first remaining one and
 * advancing removes it, so a conversation is consumed as it is read and cannot be replayed.
 * IsEndingConversation is a flag the window reads to decide how the last line is shown.
 */
using System.Collections.Generic;

namespace GuardianAngelDevil
{
    public class Conversation
    {
        public bool IsEndingConversation { get; private set; }
        List<ConversationLine> m_lines = new List<ConversationLine>();
        public Conversation(bool isEndingConversation=false) {
            IsEndingConversation = isEndingConversation;
        }

        public void AddLine(Actor speaker, string line) {
            m_lines.Add(new ConversationLine(speaker, line));
        }

        public ConversationLine CurrentLine
        {
            get
            {
                if (m_lines.Count == 0)
                {
                    return null;
                }
                return m_lines[0];
            }
        }

        public bool IsEnded
        {
            get
            {
                return m_lines.Count == 0;
            }
        }

        /// <summary>
        /// Throws when no lines remain, so callers check IsEnded first.
        /// </summary>
        public void MoveToNextLine()
        {
            m_lines.RemoveAt(0);
        }
                
        public class ConversationLine
        {
            public Actor Speaker { get; set; }
            public string Line { get; set; }
            public ConversationLine(Actor speaker, string line)
            {
                Speaker = speaker;
                Line = line;
            }
        }

        /// <summary>
        /// True only while exactly one line remains; the window uses it to relabel or hide its
        /// button.
        /// </summary>
        internal bool IsAtLastLine()
        {
            return m_lines.Count == 1;
        }
    }
}
