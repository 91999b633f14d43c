// Stand-in for MFC's CPtrList, the native host's list of void pointers: not the real code, only the
// members that the host and the event forwarding use. Its nodes live in unmanaged memory, as in the host.
using System;
using System.Runtime.InteropServices;

public unsafe struct CPtrList
{
	private struct Node
	{
		public Node* next;
		public void* data;
	}

	private Node* head;
	private Node* tail;

	/// <summary>
	/// Appends a pointer at the end of the list.
	/// </summary>
	public void AddTail(void* newElement)
	{
		Node* node = (Node*)Marshal.AllocHGlobal(sizeof(Node));
		node->next = null;
		node->data = newElement;
		if (tail == null)
			head = node;
		else
			tail->next = node;
		tail = node;
	}

	/// <summary>
	/// The position of the first pointer, IntPtr.Zero for an empty list.
	/// </summary>
	public IntPtr GetHeadPosition()
	{
		return (IntPtr)head;
	}

	/// <summary>
	/// Returns the pointer at position and moves position on to the next one (IntPtr.Zero after the last).
	/// </summary>
	public void* GetNext(ref IntPtr position)
	{
		Node* node = (Node*)position;
		position = (IntPtr)node->next;
		return node->data;
	}
}
