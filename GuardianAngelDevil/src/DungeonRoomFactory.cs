/*
 * Builds the room object for a tile map, picking the room class by the map's name. The result is
 * cached per TileMap instance, so a map that is revisited returns the same room with its state.
 */
namespace GuardianAngelDevil
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework.Content;

    using FensaLio;

    public class DungeonRoomFactory
    {
        Dictionary<string, string> m_mapNameToRoom = new Dictionary<string, string>();
        Dictionary<TileMap, IDungeonRoom> m_mapToRoom = new Dictionary<TileMap, IDungeonRoom>();

        public void AddMapping( string mapName, string roomName )
        {
            // Dictionary.Add throws if the same map name is mapped twice.
            m_mapNameToRoom.Add( mapName, roomName );
        }

        public IDungeonRoom CreateRoom( TileMap map, Actor villain, Actor hero )
        {
            IDungeonRoom room = null;
            if ( m_mapToRoom.ContainsKey( map ) )
                room = m_mapToRoom[map];
            else
            {
                // Maps with no mapping get the generic room. A mapped name that matches no case
                // below throws.
                string roomName = "GenericDungeonRoom";
                if ( m_mapNameToRoom.ContainsKey( map.Name ) )
                    roomName = m_mapNameToRoom[map.Name];

                switch ( roomName )
                {
                    case "DungeonStartRoom":
                        room = new DungeonStartRoom( map, villain, hero );
                        break;
                    case "DungeonFirstRoom":
                        room = new DungeonFirstRoom( map, villain, hero );
                        break;
                    case "GenericDungeonRoom":
                        room = new GenericDungeonRoom(map, villain, hero);
                        break;
                    case "DungeonBossRoom":
                        room = new DungeonBossRoom( map, villain, hero );
                        break;
                    default:
                        throw new InvalidOperationException( "Can't create room of type: " + roomName );
                }
                // The room is cached before return, so later calls for this map skip construction
                // and its monster loading.
                m_mapToRoom[map] = room;
            }
            return room;
        }
    }
}
