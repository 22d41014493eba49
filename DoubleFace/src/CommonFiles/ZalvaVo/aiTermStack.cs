/*
 * Keeps a sliding byte window as long as a terminator string, zero-filled at first, and reports
 * whether the bytes pushed last spell that terminator.
 */
using System;
using System.Collections;


namespace ZalvaVo.DoubleFace //namesspace for other module to be included
{
	internal class aiTermStack
	{
		ArrayList _stack;
		byte[] _term;		
		public aiTermStack(string term)
		{
			_stack=new ArrayList();
			_term=aisTextConv.AsciiBytes(term);
			
			for(int i=0;i<_term.Length;i++)
				_stack.Add((byte)0);
		}

		public int Count{get{ return _stack.Count;}}
		public int Push(byte[] str)
		{
			if(str.Length>_term.Length) throw new Exception("Stack Push length error !");
			
			_stack.AddRange(str);
			_stack.RemoveRange(0,str.Length);

			// Returns 1 so callers push single bytes while the terminator's first byte is in the
			// window; otherwise they can push the full term length.
			if(_stack.Contains(_term[0])) return 1; //to verify continiously				

			return _term.Length;
		}
		public bool ContainsTerm()
		{
			for(int i=0;i<_stack.Count;i++)
				if((byte)_stack[i]!=_term[i]) return false;

			return true;	
		}
	}
}
