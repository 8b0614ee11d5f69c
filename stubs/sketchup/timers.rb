# SketchUp stand-in: UI timers. Time passes only when the host says so (Sketchup.pass_time), so a
# run decides how many ticks a timer gets.
module UI
  @timers = {}
  @last_timer = 0
  @clock = 0.0

  class << self
    attr_reader :clock

    # Runs the block every `seconds` (once unless `repeat`); gives the timer's id.
    def start_timer(seconds, repeat = false, &block)
      id = (@last_timer += 1)
      @timers[id] = { interval: seconds.to_f, due: @clock + seconds.to_f, repeat: repeat, block: block }
      id
    end

    def stop_timer(id) = !!@timers.delete(id)

    # Host time passes: each timer fires as often as it falls due.
    def pass_time(seconds)
      stop = @clock + seconds
      while (id, timer = @timers.select { |_, t| t[:due] <= stop }.min_by { |_, t| t[:due] })
        @clock = timer[:due]
        timer[:repeat] ? timer[:due] += timer[:interval] : @timers.delete(id)
        timer[:block].call
      end
      @clock = stop
    end
  end
end
