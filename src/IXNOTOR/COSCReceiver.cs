/*
 * Listens for OSC packets on a port (8338 unless set in the inspector) on a background thread and
 * hands each message to the main thread. The listener unpacks bundles into single messages and
 * appends them to processQueue under a lock; Update drains that queue every frame through
 * BroadcastMessage. disconnect closes the receiver and clears connected, which ends the listen
 * loop.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using OSC.NET;

namespace IXNOTOR {
	public class COSCReceiver : MonoBehaviour {
		private bool connected;
		private static volatile COSCReceiver 	_instance;
		private OSC.NET.OSCReceiver 			receiver;
		private Thread 							thread;
		public int port = 8338;
		
		List<OSCMessage> processQueue = new List<OSCMessage>();
		
		public bool Connected {
			get {
				return connected;
			}
			set {
				connected = value;
			}
		}
		
		private static object _lock = new object();

		/// <summary>
		/// Uses a component already in the scene if there is one and creates its own game object
		/// only when none exists.
		/// </summary>
		public static COSCReceiver Instance
		{
			get 
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType(typeof(COSCReceiver)) as COSCReceiver;
					if (_instance == null)
					{
						// Create the gameobject
						GameObject go = new GameObject( "[OSCReceiver]" );
						_instance = go.AddComponent<COSCReceiver>();
						_instance.Init();
					}
				}
				return _instance;
			}
		}

		COSCReceiver() {
		}

		void Init() {
		}

		void Start() {
			try	{
				Debug.Log("connected");
				// Set before the thread starts because listen loops only while it is true.
				connected = true;
	            receiver = new OSCReceiver(port);
		
	           	// Fire up the new thread  
	            thread = new Thread( new ThreadStart(listen) );  
	            thread.Start();

			} catch (Exception ex) {
			    Debug.Log("failed to connect to port "+port); // Error! 
				Debug.Log(ex.Message);
			}
		}
			
		public void Update() {
			lock(processQueue) {
				foreach(OSCMessage packet in processQueue) {
					// DontRequireReceiver lets the broadcast pass silently when no component on
					// this object or its children handles OSCMessageReceived.
					BroadcastMessage("OSCMessageReceived", packet, SendMessageOptions.DontRequireReceiver); // Process Packet
				}
				processQueue.Clear();
			}
		}

		public void OnApplicationQuit() {
			disconnect();
			DestroyImmediate(gameObject);			// for instant destroy (not waited to next update)
		}
		
	    public void disconnect() {
	        if (receiver != null)
	            receiver.Close();
	        
			receiver = null;
			connected = false;

			lock(processQueue) {
				processQueue.Clear();
			}
	    }
		
		private void listen() {  
			while(connected) {
				try {
					OSCPacket packet = receiver.Receive();
					
					if (packet != null) {
						lock (processQueue) {
							if (packet.IsBundle()) {
								ArrayList messages = packet.Values;
								for (int i = 0; i < messages.Count; i++)
									processQueue.Add((OSCMessage)messages[i]);
							} else {
								processQueue.Add((OSCMessage)packet);			
							}
						}
					} else {
						Console.WriteLine("null packet");
					}

						
			    } catch (Exception ex) {
					Debug.Log(ex.Message);
			        Console.WriteLine(ex.Message);
				}
			}
		}
	}
}
