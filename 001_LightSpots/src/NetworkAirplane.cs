/*
 * Copies an Airplane's simulation state from the server to clients over UNET. On the server,
 * FixedUpdate copies the Airplane's fields into sync variables every 0.1 s. Flags are packed into
 * one bit mask, small enum and counter values into byte slots of two ints, object references into
 * indices or hash values, and the route into a two-point window that moves along it. On clients it
 * runs every 0.05 s, unpacks those values into the Airplane, and matches indices and hashes
 * against Game.instance's roads, timetable actions and airplane types. The Network_* setters mark
 * each change in a dirty-bit mask, and OnSerialize and OnDeserialize write and read changed fields
 * in one fixed order that both sides must share.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;

public class NetworkAirplane : NetworkBehaviour {
	/// <summary>
	/// O_state, O_action, O_landtrick and O_owner are bit offsets into _statevars; O_touchngo,
	/// O_stopngo and O_lowapp are offsets into _localtraffvars. The client reads each slot back
	/// with a 0x7f mask, so every packed value must lie in 0..127 or it comes back truncated or
	/// overlaps the next slot.
	/// </summary>
	const int O_state=8;
	const int O_action=16;
	const int O_landtrick=24;
	const int O_owner=0;
	const int O_touchngo=8;
	const int O_stopngo=0;
    const int O_lowapp = 16;
    /// <summary>
    /// Sync variables are written only through the Network_* properties on the server. Each
    /// property sets the field's dirty bit, and OnSerialize/OnDeserialize fix its position on the
    /// wire.
    /// </summary>
    [SyncVar] public Vector3 _pos;
	/// <summary>
	/// Carries two route points at once: x,y is route point _routecnt and z,w is the point after
	/// it.
	/// </summary>
	[SyncVar] public Vector4 _route;
	/// <summary>
	/// Index of the first route point carried in _route; a negative value (-2) tells clients to
	/// clear their route.
	/// </summary>
	[SyncVar] public int _routecnt;
	[SyncVar] public float _rot;
	[SyncVar] public float _alt;
	[SyncVar] public float _tilt;
	[SyncVar] public string _name;
	[SyncVar] public string _sayname;
	/// <summary>
	/// _type, _timetable and _timetable_outgoing carry netcrc hashes that the client matches
	/// against its own lists; 0 in _timetable_outgoing means no outgoing timetable.
	/// </summary>
	[SyncVar] public long _type;
	/// <summary>
	/// Road references are sent as the road's netidx, with 0 for none; the client treats a nonzero
	/// value n as gmd.airfield.roads[n-1].
	/// </summary>
	[SyncVar] public int _trgrunway;
	[SyncVar] public int _atroad;
	[SyncVar] public int _terminal;
	[SyncVar] public int _globalterminal;
	[SyncVar] public int _netidx;
	[SyncVar] public float _lv;
	[SyncVar] public long _timetable;
	[SyncVar] public long _timetable_outgoing;
	[SyncVar] public int _statevars;
	[SyncVar] public int _localtraffvars;
	[SyncVar] public int _bools;

    /// <summary>
    /// Bit flags packed into _bools. Each must be a distinct power of two, and a new flag needs
    /// both a pack line on the server and an unpack line on the client.
    /// </summary>
    const int B_departure=1;
	const int B_trailing=2;
	const int B_netstrip=4;
	const int B_active=8;
	const int B_navon=16;
	const int B_beaconon=32;
	const int B_landon=64;
	const int B_navstrobeon=128;
	const int B_taxion=256;
	const int B_requestingpush=512;
	const int B_takeoff=1024;
	const int B_localtraffic=2048;
	const int B_deleted=4096;

	/// <summary>
	/// Route length seen on the previous server tick, used to detect that the route was replaced.
	/// </summary>
	int prev_routecnt;
	/// <summary>
	/// The role is cached once. With neither a server nor a client running, the component disables
	/// itself, so FixedUpdate never touches the network properties.
	/// </summary>
	void Start () {
		server = NetworkServer.active;
		client = NetworkClient.active;
		if(!server && !client) enabled=false;
		ap = GetComponent<Airplane>();
		gmd = Game.instance;
		}

	Airplane ap;
	/// <summary>
	/// Countdown to the next sync tick, lowered by Time.fixedDeltaTime at the end of every
	/// FixedUpdate.
	/// </summary>
	float refreshtimer;
	
	bool server;
	bool client;
	Game gmd;

	/// <summary>
	/// Runs the server push and the client pull on a timer rather than on every physics step. On a
	/// host both branches run in the same tick, and the client branch's 0.05 s reset replaces the
	/// server's 0.1 s.
	/// </summary>
	void FixedUpdate () {
		if(refreshtimer<=0) {
			if(server) {
				refreshtimer = 0.1f;
				Network_pos = ap._pos;
				Network_rot = ap._rot;
				Network_alt = ap._alt;
				

				// The mask is rebuilt from zero each tick so that cleared flags are sent as
				// cleared. B_netstrip is set whenever _showstrip is non-null.
				int bools=0;
				bools |= ap._showstrip!=null ? B_netstrip : 0;
				bools |= ap._navon ? B_navon : 0;
				bools |= ap._beaconon ? B_beaconon : 0;
				bools |= ap._landon ? B_landon : 0;
				bools |= ap._navstrobeon ? B_navstrobeon : 0;
				bools |= ap._taxion ? B_taxion : 0;
				bools |= ap._departure ? B_departure : 0;
				bools |= ap._takeoff ? B_takeoff : 0;
				bools |= ap._active ? B_active : 0;
				bools |= ap._requestingpush ? B_requestingpush : 0;
				bools |= ap._trailing ? B_trailing : 0;
				bools |= ap._localtraffic ? B_localtraffic : 0;
				bools |= ap._deleted ? B_deleted : 0;
				Network_bools=bools;

				// The route is streamed two points per tick. A changed length sends -2 so clients
				// drop their copy; the next tick moves -2 to 0, and later ticks step by 2,
				// returning to 0 past the end. With 3 points the pairs sent are (0,1), then (2,2)
				// because r0 is clamped to the last index, then (0,1) again.
				if(ap._route.Count>0) {
				if(ap._route.Count!=prev_routecnt) //new route
					Network_routecnt = -2;
				else {
					// Network_routecnt assigns _routecnt through SetSyncVar immediately, so the
					// lines below already index with the new value.
					Network_routecnt = _routecnt+2;
					if(_routecnt>=ap._route.Count) Network_routecnt = 0;
							int r0 = _routecnt+1;
					if(r0>=ap._route.Count) r0=_routecnt;
					Network_route = new Vector4(ap._route[_routecnt].x, ap._route[_routecnt].y, ap._route[r0].x, ap._route[r0].y);
				}} else {
					// An empty route is also sent as -2, which clears the client's list.
					Network_routecnt = -2;
				}
				prev_routecnt = ap._route.Count;

				// Each value takes its own byte. For example, owner 1, state 3 and action 2 give 1
				// | 3<<8 | 2<<16 = 131841, and the client's (131841>>8) & 0x7f yields 3 again.
				int statevars=0;
				statevars |= (((int)ap._state)<<O_state);
				statevars |= (((int)ap._landtrick)<<O_landtrick);
				statevars |= (((int)ap._action)<<O_action);
				statevars |= (((int)ap._owner)<<O_owner);
				Network_statevars = statevars;

				// The three local-traffic counters use the same byte packing and are read back
				// with a 0x7f mask.
				int localtraffvars=0;
				localtraffvars |= (ap._stopngo<<O_stopngo);
				localtraffvars |= (ap._touchngo<<O_touchngo);
                localtraffvars |= (ap._lowapp << O_lowapp);
                Network_localtraffvars = localtraffvars;

				Network_name = ap._name;
				Network_sayname = ap._sayname;
				Network_type = ap._type._netcrc;
				Network_tilt = ap._tilt;
				Network_lv = ap._lv;
				Network_netidx = ap._netidx;

				// _timetable is dereferenced without a null check, so every airplane synced by the
				// server must have one.
				Network_timetable = ap._timetable.netcrc;
				if(ap._timetable.outgoing!=null)	Network_timetable_outgoing = ap._timetable.outgoing.netcrc;
				else								Network_timetable_outgoing = 0;

				// A missing reference sends 0, which the client maps back to null.
				if(ap._trgrunway!=null)		Network_trgrunway = ap._trgrunway.netidx;
				else						Network_trgrunway = 0;

				if(ap._terminal!=null)		Network_terminal = ap._terminal.netidx;
				else						Network_terminal = 0;

				if(ap._globalterminal!=null)Network_globalterminal = ap._globalterminal.netidx;
				else						Network_globalterminal = 0;

				if(ap._atroad!=null)		Network_atroad = ap._atroad.netidx;
				else						Network_atroad = 0;

			}
			// Copies the sync variables into the Airplane. Position, rotation and altitude go to
			// the _net* fields; _pos, _rot and _alt are written only when a timetable or type is
			// matched below.
			if(client){
				refreshtimer = 0.05f;

				ap._netpos = _pos;

				ap._netrot = _rot;
				ap._netrot = _rot;
				ap._netalt = _alt;

				// Each flag is read back with the same B_ constant the server used to pack it.
				ap._navon = (_bools & B_navon)>0;
				ap._beaconon = (_bools & B_beaconon)>0;
				ap._landon = (_bools & B_landon)>0;
				ap._navstrobeon = (_bools & B_navstrobeon) > 0;
				ap._taxion = (_bools & B_taxion)>0;
				ap._departure = (_bools & B_departure)>0;
				ap._takeoff = (_bools & B_takeoff)>0;
				ap._active = (_bools & B_active)>0;
				ap._requestingpush = (_bools & B_requestingpush)>0;
				ap._trailing = (_bools & B_trailing)>0;
				ap._localtraffic = (_bools & B_localtraffic)>0;
				ap._active = (_bools & B_active)>0;
				ap._netstrip = (_bools & B_netstrip)>0;
				ap._deleted = (_bools & B_deleted)>0;
				
				ap._netidx = _netidx;

				// A negative count clears the list. Otherwise the list is grown with copies of the
				// received first point until index _routecnt exists. That slot gets x,y, and z,w
				// goes to the following slot, or to the last slot when the list ends at _routecnt.
				if(_routecnt<0) ap._route.Clear();
				else {
					while(ap._route.Count<=_routecnt) { ap._route.Add(new Vector3(_route.x, _route.y, 0f)); }
					ap._route[_routecnt] = new Vector3(_route.x, _route.y, 0f);
					{ int r0=_routecnt+1; if(r0>=ap._route.Count) r0=ap._route.Count-1;   ap._route[r0] = new Vector3(_route.z, _route.w, 0f); }
				}

				// Each byte slot is shifted down and only its low 7 bits are kept.
				ap._state = (Airplane.STATES)((_statevars>>O_state) & 0x7f);
				ap._action = (Airplane.ACTIONS)((_statevars>>O_action) & 0x7f);
				ap._landtrick = (Airplane.LANDING_TRICKS)((_statevars>>O_landtrick) & 0x7f);
				ap._owner = (Airplane.OWNER)((_statevars>>O_owner) & 0x7f);

				ap._stopngo = (_localtraffvars>>O_stopngo) & 0x7f;
				ap._touchngo = (_localtraffvars>>O_touchngo) & 0x7f;
                ap._lowapp = (_localtraffvars>>O_lowapp) & 0x7f;

                // The GameObject is renamed to the synced name on every tick.
                ap.gameObject.name = _name;
				ap._name = _name;
				ap._tilt = _tilt;
				ap._lv = _lv;

				ap._sayname = _sayname;

				// Indices are 1-based into gmd.airfield.roads. Zero, negative values and values
				// past the end of the list all give null, so an index for a road the client lacks
				// clears the reference instead of throwing.
				int roadcnt = RoadCount();

				if(_trgrunway>0 && _trgrunway<=roadcnt) ap._trgrunway=gmd.airfield.roads[_trgrunway-1];
				else ap._trgrunway = null;

				if(_terminal>0 && _terminal<=roadcnt) ap._terminal = gmd.airfield.roads[_terminal-1];
				else ap._terminal = null;

				if(_globalterminal>0 && _globalterminal<=roadcnt) ap._globalterminal = gmd.airfield.roads[_globalterminal-1];
				else ap._globalterminal = null;

				if(_atroad>0 && _atroad<=roadcnt) ap._atroad = gmd.airfield.roads[_atroad-1];
				else ap._atroad = null;

				// The timetable is looked up by netcrc only when none is set or the hash has
				// changed. A match snaps _pos to the synced position and clears outgoing, which
				// the next block restores. With no match the old timetable stays; with several
				// matches the last one wins, since the loop does not stop.
				if(ap._timetable==null || ap._timetable.netcrc!=_timetable) {
					for(int k=gmd.timetable.actions.Count, i=0;i<k;++i) { Timetable.Action_t a = gmd.timetable.actions[i]; 
					if(a.netcrc==_timetable) { 
						ap._pos = _pos;
						if(ap._timetable==null) ap.LogW("CREATE CLIENT AIRPLANE: "+ap._name); else ap.LogW("SWITCH TO RESTARTER CLIENT TIMETABLE: "+ap._name);

						ap._timetable = a; 
						ap._timetable.outgoing=null;
						ap.SearchAirlineTexture();
					} }
				}
				// Outgoing is resolved only once a timetable exists; 0 clears it. Otherwise the
				// search stops at the first action with the hash, snaps position, rotation and
				// altitude to the synced values, and a failed search is logged.
				if(ap._timetable!=null) {
				if(_timetable_outgoing==0) ap._timetable.outgoing = null;
				else if(ap._timetable.outgoing==null || ap._timetable.outgoing.netcrc!=_timetable_outgoing) {
					bool searching=true;
					int k=Game.instance.timetable.actions.Count;
					for(int i=0;i<k && searching;++i)  { Timetable.Action_t a = Game.instance.timetable.actions[i];
						if(a.netcrc==_timetable_outgoing) { 
							searching=false;
							ap.LogW("SET OUTGOING TIMETABLE: "+ap._name);
							ap._timetable.outgoing = a;
							ap._pos = _pos;
							ap._rot = _rot;
							ap._alt = _alt;
						} 
					}
					if(ap._timetable.outgoing==null) ap.LogW("SET OUTGOING ERROR: "+ap._name); 
                } 
            }
				// The type is resolved only while ap._type is null, on the first tick that finds a
				// matching hash; later changes to _type are not applied.
				if(ap._type==null) {
					for(int k=Game.instance.airptypes.Count, i=0;i<k;++i) { Airptype a = Game.instance.airptypes[i]; if(a._netcrc==_type) { ap._type = a; ap._pos = _pos; ap._rot = _rot; ap._alt = _alt; } }
				}
				}
			}
		refreshtimer-=Time.fixedDeltaTime;
		}

	private int RoadCount() {
		return gmd.airfield.roads.Count;
		}

    /// <summary>
    /// Each setter passes the value to SetSyncVar with its own dirty bit, from 1u for _pos up to
    /// 524288u for _bools. The bit order must match the field order in OnSerialize and
    /// OnDeserialize.
    /// </summary>
    public Vector3 Network_pos {
		get {
			return _pos;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _pos, 1u);
				}
	}
	public Vector4 Network_route {
		get {
			return _route;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _route, 2u);
				}
	}
	public int Network_routecnt {
		get {
			return _routecnt;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _routecnt, 4u);
				}
	}
	public float Network_rot {
		get {
			return _rot;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _rot, 8u);
				}
	}
	public float Network_alt {
		get {
			return _alt;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _alt, 16u);
				}
	}
	public float Network_tilt {
		get {
			return _tilt;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _tilt, 32u);
				}
	}
	public string Network_name {
		get {
			return _name;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _name, 64u);
				}
	}
	public string Network_sayname {
		get {
			return _sayname;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _sayname, 128u);
				}
	}
	public long Network_type {
		get {
			return _type;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _type, 256u);
				}
	}
	public int Network_trgrunway {
		get {
			return _trgrunway;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _trgrunway, 512u);
				}
	}
	public int Network_atroad {
		get {
			return _atroad;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _atroad, 1024u);
				}
	}
	public int Network_terminal {
		get {
			return _terminal;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _terminal, 2048u);
				}
	}
	public int Network_globalterminal {
		get {
			return _globalterminal;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _globalterminal, 4096u);
				}
	}
	public int Network_netidx {
		get {
			return _netidx;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _netidx, 8192u);
				}
	}
	public float Network_lv {
		get {
			return _lv;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _lv, 16384u);
				}
	}
	public long Network_timetable {
		get {
			return _timetable;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _timetable, 32768u);
				}
	}
	public long Network_timetable_outgoing {
		get {
			return _timetable_outgoing;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _timetable_outgoing, 65536u);
				}
	}
	public int Network_statevars {
		get {
			return _statevars;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _statevars, 131072u);
				}
	}
	public int Network_localtraffvars {
		get {
			return _localtraffvars;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _localtraffvars, 262144u);
				}
	}
	public int Network_bools {
		get {
			return _bools;
		}
		[param: In]
		set {
			SetSyncVar(value, ref _bools, 524288u);
				}
	}
    private void UNetVersion ()
	{
	}

	/// <summary>
	/// forceAll writes every field in a fixed order with no mask. Otherwise the dirty mask is
	/// written once, ahead of the first changed field, followed by each changed field in ascending
	/// bit order; when nothing is dirty the mask is still written and false is returned. Signed
	/// values are cast to unsigned for packed writing, so -2 travels as a large unsigned number and
	/// the cast on read restores it.
	/// </summary>
	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		if (forceAll) {
			writer.Write(_pos);
			writer.Write(_route);
			writer.WritePackedUInt32((uint)_routecnt);
			writer.Write(_rot);
			writer.Write(_alt);
			writer.Write(_tilt);
			writer.Write(_name);
			writer.Write(_sayname);
			writer.WritePackedUInt64((ulong)_type);
			writer.WritePackedUInt32((uint)_trgrunway);
			writer.WritePackedUInt32((uint)_atroad);
			writer.WritePackedUInt32((uint)_terminal);
			writer.WritePackedUInt32((uint)_globalterminal);
			writer.WritePackedUInt32((uint)_netidx);
			writer.Write(_lv);
			writer.WritePackedUInt64((ulong)_timetable);
			writer.WritePackedUInt64((ulong)_timetable_outgoing);
			writer.WritePackedUInt32((uint)_statevars);
			writer.WritePackedUInt32((uint)_localtraffvars);
			writer.WritePackedUInt32((uint)_bools);
			return true;
		}
		bool written = false;
		if ((base.syncVarDirtyBits & 1u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_pos);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_route);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_routecnt);
		}
		if ((base.syncVarDirtyBits & 8u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_rot);
		}
		if ((base.syncVarDirtyBits & 16u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_alt);
		}
		if ((base.syncVarDirtyBits & 32u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_tilt);
		}
		if ((base.syncVarDirtyBits & 64u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_name);
		}
		if ((base.syncVarDirtyBits & 128u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_sayname);
		}
		if ((base.syncVarDirtyBits & 256u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt64((ulong)_type);
		}
		if ((base.syncVarDirtyBits & 512u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_trgrunway);
		}
		if ((base.syncVarDirtyBits & 1024u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_atroad);
		}
		if ((base.syncVarDirtyBits & 2048u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_terminal);
		}
		if ((base.syncVarDirtyBits & 4096u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_globalterminal);
		}
		if ((base.syncVarDirtyBits & 8192u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_netidx);
		}
		if ((base.syncVarDirtyBits & 16384u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.Write(_lv);
		}
		if ((base.syncVarDirtyBits & 32768u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt64((ulong)_timetable);
		}
		if ((base.syncVarDirtyBits & 65536u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt64((ulong)_timetable_outgoing);
		}
		if ((base.syncVarDirtyBits & 131072u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_statevars);
		}
		if ((base.syncVarDirtyBits & 262144u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_localtraffvars);
		}
		if ((base.syncVarDirtyBits & 524288u) != 0u) {
			if (!written) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
						}
			writer.WritePackedUInt32((uint)_bools);
		}
		if (!written) {
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return written;
	}

	/// <summary>
	/// Reads in exactly the order OnSerialize writes: the full set with no mask for the initial
	/// state, otherwise a mask and then only the flagged fields. Only the raw sync fields change
	/// here; the client's FixedUpdate copies them into the Airplane on its next tick.
	/// </summary>
	public override void OnDeserialize (NetworkReader reader, bool initialState)
	{
		if (initialState) {
			_pos = reader.ReadVector3();
			_route = reader.ReadVector4();
			_routecnt = (int)reader.ReadPackedUInt32();
			_rot = reader.ReadSingle();
			_alt = reader.ReadSingle();
			_tilt = reader.ReadSingle();
			_name = reader.ReadString();
			_sayname = reader.ReadString();
			_type = (long)reader.ReadPackedUInt64();
			_trgrunway = (int)reader.ReadPackedUInt32();
			_atroad = (int)reader.ReadPackedUInt32();
			_terminal = (int)reader.ReadPackedUInt32();
			_globalterminal = (int)reader.ReadPackedUInt32();
			_netidx = (int)reader.ReadPackedUInt32();
			_lv = reader.ReadSingle();
			_timetable = (long)reader.ReadPackedUInt64();
			_timetable_outgoing = (long)reader.ReadPackedUInt64();
			_statevars = (int)reader.ReadPackedUInt32();
			_localtraffvars = (int)reader.ReadPackedUInt32();
			_bools = (int)reader.ReadPackedUInt32();
			return;
		}
		// These bit values match the ones passed to SetSyncVar in the Network_* setters.
		int dirtybits = (int)reader.ReadPackedUInt32();
		if ((dirtybits & 1) != 0) {
			_pos = reader.ReadVector3();
		}
		if ((dirtybits & 2) != 0) {
			_route = reader.ReadVector4();
		}
		if ((dirtybits & 4) != 0) {
			_routecnt = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 8) != 0) {
			_rot = reader.ReadSingle();
		}
		if ((dirtybits & 16) != 0) {
			_alt = reader.ReadSingle();
		}
		if ((dirtybits & 32) != 0) {
			_tilt = reader.ReadSingle();
		}
		if ((dirtybits & 64) != 0) {
			_name = reader.ReadString();
		}
		if ((dirtybits & 128) != 0) {
			_sayname = reader.ReadString();
		}
		if ((dirtybits & 256) != 0) {
			_type = (long)reader.ReadPackedUInt64();
		}
		if ((dirtybits & 512) != 0) {
			_trgrunway = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 1024) != 0) {
			_atroad = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 2048) != 0) {
			_terminal = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 4096) != 0) {
			_globalterminal = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 8192) != 0) {
			_netidx = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 16384) != 0) {
			_lv = reader.ReadSingle();
		}
		if ((dirtybits & 32768) != 0) {
			_timetable = (long)reader.ReadPackedUInt64();
		}
		if ((dirtybits & 65536) != 0) {
			_timetable_outgoing = (long)reader.ReadPackedUInt64();
		}
		if ((dirtybits & 131072) != 0) {
			_statevars = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 262144) != 0) {
			_localtraffvars = (int)reader.ReadPackedUInt32();
		}
		if ((dirtybits & 524288) != 0) {
			_bools = (int)reader.ReadPackedUInt32();
		}
	}
}
